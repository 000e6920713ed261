-- Seed data: system settings, lookup rows, the admin login, menus, rights, leave types, flow and shifts.
insert into t_system_info(content,custom,email,email_user,email_pwd,email_smtp,email_port,if_use) values('欢迎使用假期管理系统，请用工号和密码登录。','','admin@mail.example','','','127.0.0.1','25','1')
GO
set identity_insert t_system_baseinfo on
insert into t_system_baseinfo(id,info_type,info_code,info_name,info_desc,sort_id) values(1,'角色类型','system','系统管理员','',3)
insert into t_system_baseinfo(id,info_type,info_code,info_name,info_desc,sort_id) values(2,'角色类型','manager','部门经理','',2)
insert into t_system_baseinfo(id,info_type,info_code,info_name,info_desc,sort_id) values(3,'角色类型','common','普通员工','',1)
insert into t_system_baseinfo(id,info_type,info_code,info_name,info_desc,sort_id) values(4,'审批状态','1','编辑中','',1)
insert into t_system_baseinfo(id,info_type,info_code,info_name,info_desc,sort_id) values(5,'审批状态','2','审批中','',2)
insert into t_system_baseinfo(id,info_type,info_code,info_name,info_desc,sort_id) values(6,'审批状态','3','审批完毕','',3)
insert into t_system_baseinfo(id,info_type,info_code,info_name,info_desc,sort_id) values(7,'审批状态','4','未通过','',4)
insert into t_system_baseinfo(id,info_type,info_code,info_name,info_desc,sort_id) values(8,'审批流程','flow1','请假审批流程','',1)
insert into t_system_baseinfo(id,info_type,info_code,info_name,info_desc,sort_id) values(9,'婚姻状况','1','未婚','',1)
insert into t_system_baseinfo(id,info_type,info_code,info_name,info_desc,sort_id) values(10,'婚姻状况','2','已婚','',2)
set identity_insert t_system_baseinfo off
GO
insert into t_system_department(parent_id,dept_name,sort_id) values(0,'总公司',1)
insert into t_system_person(per_id,per_name,sex,dept_id,duty,pwd,memo) values('admin','管理员','男',1,'系统管理员','admin','')
insert into t_system_role_user(role_id,per_id) values(1,'admin')
GO
set identity_insert t_system_menu on
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(1,'系统管理','',0,1)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(2,'假期管理','',0,2)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(3,'考勤管理','',0,3)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(4,'统计分析','',0,4)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(11,'部门人员','../aspx/sys/frm_person.aspx',1,1)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(12,'人员导入','../aspx/sys/imp_person_grid.aspx',1,2)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(13,'角色成员','../aspx/sys/frm_role_user.aspx',1,3)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(14,'角色权限','../aspx/sys/frm_role_menu.aspx',1,4)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(15,'用户权限','../aspx/sys/frm_user_right.aspx',1,5)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(16,'菜单管理','../aspx/sys/frm_system_menu.aspx',1,6)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(17,'基础数据','../aspx/sys/frm_baseinfo.aspx',1,7)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(18,'系统设置','../aspx/sys/system_set.aspx',1,8)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(19,'数据备份','../aspx/sys/backup.aspx',1,9)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(20,'修改密码','../aspx/changepassword.aspx',1,10)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(21,'请假申请','../aspx/jq/holiday_apply_edit.aspx',2,1)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(22,'加班申请','../aspx/jq/jb_apply_edit.aspx',2,2)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(23,'调班申请','../aspx/jq/tb_apply_edit.aspx',2,3)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(24,'假期类别','../aspx/jq/holiday_set_edit.aspx',2,4)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(25,'假期额度','../aspx/jq/person_holiday_edit.aspx',2,5)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(26,'额度导入','../aspx/jq/imp_person_holiday.aspx',2,6)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(27,'工时计算','../aspx/jq/WebForm1.aspx',2,7)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(31,'班次设置','../aspx/kq/class_set_edit.aspx',3,1)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(32,'节假日','../aspx/kq/feast_edit.aspx',3,2)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(33,'考勤规则','../aspx/kq/frm_rule_define.aspx',3,3)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(34,'部门人员班次','../aspx/kq/frm_dept_man_class.aspx',3,4)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(35,'人员班次','../aspx/kq/frm_dept_per_class2.aspx',3,5)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(36,'部门排班','../aspx/kq/frm_dept_arrangeclass.aspx',3,6)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(41,'月考勤统计','../aspx/tj/attend_month_tj.aspx',4,1)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(42,'月请假统计','../aspx/tj/leave_month.aspx',4,2)
insert into t_system_menu(id,menu_name,url,parent_id,sort_id) values(43,'年假期统计','../aspx/tj/holiday_year_tj.aspx',4,3)
set identity_insert t_system_menu off
GO
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) select 1,id,1,1 from t_system_menu
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(2,20,1,1)
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(2,21,1,1)
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(2,22,1,1)
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(2,23,1,1)
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(2,41,0,1)
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(2,42,0,1)
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(2,43,0,1)
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(3,20,1,1)
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(3,21,1,1)
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(3,22,1,1)
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(3,23,1,1)
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(3,41,0,1)
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(3,42,0,1)
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) values(3,43,0,1)
GO
set identity_insert t_holiday_set on
insert into t_holiday_set(id,hd_name,limit_days,limit_num,flow_id,sort_id,info_code) values(1,'年休假',0,0,8,1,'r1')
insert into t_holiday_set(id,hd_name,limit_days,limit_num,flow_id,sort_id,info_code) values(2,'事假',0,0,8,2,'r2')
insert into t_holiday_set(id,hd_name,limit_days,limit_num,flow_id,sort_id,info_code) values(3,'加班',0,0,8,3,'r3')
insert into t_holiday_set(id,hd_name,limit_days,limit_num,flow_id,sort_id,info_code) values(4,'调班',0,0,8,4,'r4')
set identity_insert t_holiday_set off
GO
set identity_insert t_flow_define on
insert into t_flow_define(id,flow_id,cur_role,cur_approve_state,next_id,condition,sort_id) values(1,8,3,1,4,'',1)
insert into t_flow_define(id,flow_id,cur_role,cur_approve_state,next_id,condition,sort_id) values(2,8,2,1,5,'',2)
insert into t_flow_define(id,flow_id,cur_role,cur_approve_state,next_id,condition,sort_id) values(3,8,1,1,5,'',3)
insert into t_flow_define(id,flow_id,cur_role,cur_approve_state,next_id,condition,sort_id) values(4,8,2,2,5,'',4)
insert into t_flow_define(id,flow_id,cur_role,cur_approve_state,next_id,condition,sort_id) values(5,8,1,2,6,'',5)
insert into t_flow_define(id,flow_id,cur_role,cur_approve_state,next_id,condition,sort_id) values(6,8,1,3,null,'',6)
set identity_insert t_flow_define off
GO
insert into t_nxj(min1,max1,jq_days) values(0,1,0)
insert into t_nxj(min1,max1,jq_days) values(1,10,5)
insert into t_nxj(min1,max1,jq_days) values(10,20,10)
insert into t_nxj(min1,max1,jq_days) values(20,100,15)
GO
insert into t_kq_class(class_name,sort_id,card_type,on_type,on_time,on_s_time,on_e_time,off_type,off_time,off_s_time,off_e_time,on_type1,on_time1,on_s_time1,on_e_time1,off_type1,off_time1,off_s_time1,off_e_time1) values('休息',2,0,0,'','','',0,'','','',0,'','','',0,'','','')
insert into t_kq_class(class_name,sort_id,card_type,on_type,on_time,on_s_time,on_e_time,off_type,off_time,off_s_time,off_e_time,on_type1,on_time1,on_s_time1,on_e_time1,off_type1,off_time1,off_s_time1,off_e_time1) values('节日',3,0,0,'','','',0,'','','',0,'','','',0,'','','')
insert into t_kq_class(class_name,sort_id,card_type,on_type,on_time,on_s_time,on_e_time,off_type,off_time,off_s_time,off_e_time,on_type1,on_time1,on_s_time1,on_e_time1,off_type1,off_time1,off_s_time1,off_e_time1) values('正常班',1,0,0,'09:00','07:00','10:00',0,'18:00','17:00','23:00',0,'09:00','07:00','10:00',0,'18:00','17:00','23:00')
GO
insert into t_system_menu(menu_name,url,parent_id,sort_id) values('审批流程','../aspx/jq/flow_list.aspx',2,8)
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) select 1,id,1,1 from t_system_menu where url='../aspx/jq/flow_list.aspx'
GO

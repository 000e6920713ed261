-- Stored procedures called by sys/menu.aspx.cs and sys/userright.aspx.cs: save one rights row.
create procedure proc_SYSTEM_ROLE_RIGHT_Update @ROLE_ID int, @MENU_ID int, @IF_MODIFY int, @IF_QUERY int
as
begin
update t_system_role_right set if_modify=@IF_MODIFY, if_query=@IF_QUERY where role_id=@ROLE_ID and menu_id=@MENU_ID
insert into t_system_role_right(role_id,menu_id,if_modify,if_query) select @ROLE_ID,@MENU_ID,@IF_MODIFY,@IF_QUERY where not exists (select 1 from t_system_role_right where role_id=@ROLE_ID and menu_id=@MENU_ID)
end
GO
create procedure proc_SYSTEM_USER_RIGHT_Update @USER_ID nvarchar(50), @MENU_ID int, @IF_MODIFY int, @IF_QUERY int
as
begin
update t_system_user_right set if_modify=@IF_MODIFY, if_query=@IF_QUERY where per_id=@USER_ID and menu_id=@MENU_ID
insert into t_system_user_right(per_id,menu_id,if_modify,if_query) select @USER_ID,@MENU_ID,@IF_MODIFY,@IF_QUERY where not exists (select 1 from t_system_user_right where per_id=@USER_ID and menu_id=@MENU_ID)
end
GO
-- Called by tj/attend_month_tj.aspx.cs: replaces the month's t_kq_attend_month rows of one person (@flag=0),
-- one department (1) or everyone (2). Planned days: arranged with a shift that has an on_time, holidays left out;
-- punches from t_kq_attend_day ('HH:mm'); a planned day without punch or approved leave is absent.
create procedure PRO_KQ_RESULT_MONTH @p_month varchar(7), @p_perordept varchar(50), @flag int
as
begin
delete from t_kq_attend_month where ym=@p_month and per_id in (select per_id from t_system_person where (@flag=0 and per_id=@p_perordept) or (@flag=1 and cast(dept_id as varchar(50))=@p_perordept) or @flag=2)
insert into t_kq_attend_month(per_id,ym,m_plan,m_real,m_late,m_leave_early,m_absent)
select p.per_id,@p_month,count(t.ac_date),count(t.kq_date),
isnull(sum(case when t.first_card>t.on_time then 1 else 0 end),0),
isnull(sum(case when t.last_card<t.off_time then 1 else 0 end),0),
isnull(sum(case when t.kq_date is null and t.leave_id is null then 1 else 0 end),0)
from t_system_person p left join
(select a.per_id,a.ac_date,c.on_time,c.off_time,d.kq_date,d.first_card,d.last_card,
(select max(h.id) from t_holiday_apply h where h.per_id=a.per_id and h.approve_state=3 and convert(varchar(10),a.ac_date,121) between convert(varchar(10),h.s_date,121) and (case h.hd_cancel when 0 then convert(varchar(10),h.e_date,121) else convert(varchar(10),h.cancel_date,121) end)) leave_id
from t_kq_arrange_class a inner join t_kq_class c on c.id=a.class_id
left join t_kq_attend_day d on d.per_id=a.per_id and convert(varchar(10),d.kq_date,121)=convert(varchar(10),a.ac_date,121)
where convert(varchar(7),a.ac_date,121)=@p_month and c.on_time<>''
and not exists (select 1 from t_kq_feast f where convert(varchar(10),f.feast_date,121)=convert(varchar(10),a.ac_date,121))) t on t.per_id=p.per_id
where (@flag=0 and p.per_id=@p_perordept) or (@flag=1 and cast(p.dept_id as varchar(50))=@p_perordept) or @flag=2
group by p.per_id
end
GO

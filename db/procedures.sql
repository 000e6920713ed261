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

/*
 * Holds the logged-in user's details as string properties plus two ArrayList role lists. It is
 * Serializable so it can pass through serialized session storage, which also requires whatever the
 * ArrayLists hold to be serializable.
 */
using System;
using System.Collections;

namespace selraria
{
    /// <summary>
    /// 登录用户信息，保存在 Session["per"]
    /// </summary>
    [Serializable]
    public class perinfo
    {
        public string Userid { get; set; }
        public string Username { get; set; }
        public string Sex { get; set; }
        public string Deptname { get; set; }
        public string Deptid { get; set; }
        public string Managerdeptid { get; set; }
        public string Dutytype { get; set; }
        public string Managerperid { get; set; }
        public string Sn { get; set; }
        public string Start { get; set; }
        public string Custom { get; set; }
        public string If_use { get; set; }
        public ArrayList Rolelst { get; set; }
        public ArrayList Rolelst_id { get; set; }
    }
}

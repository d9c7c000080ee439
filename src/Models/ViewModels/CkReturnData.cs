/*
 * Carries the data for one hall and in-game entry of a user: names, codes, a comparison string,
 * gold and deposited amounts, and a result. It also holds a second set of reply fields for the
 * client.
 */
namespace CalviVel.Models.ViewModels
{
    public class CkReturnData
    {
        /// <summary>
        /// The empty constructor lets serializers and model binding create an instance and then
        /// fill it through the setters.
        /// </summary>
        public CkReturnData() { }

        /// <summary>
        /// Sets only the first ten properties; Usernameclient, Msg, Cmygolds, Rollid and Ntype keep
        /// their defaults until they are assigned.
        /// </summary>
        public CkReturnData(string userid, string username, string hallcode, string ingame, string hallname,
            string ingamename, string compare, int gold, int deposited, string result)
        {
            this.userid = userid;
            this.username = username;
            this.hallcode = hallcode;
            this.ingame = ingame;
            this.hallname = hallname;
            this.ingamename = ingamename;
            this.compare = compare;
            this.gold = gold;
            this.deposited = deposited;
            this.result = result;
        }

        public string userid { get; set; }
        public string username { get; set; }
        public string hallcode { get; set; }
        public string ingame { get; set; }
        public string hallname { get; set; }
        public string ingamename { get; set; }
        public string compare { get; set; }
        public int gold { get; set; }
        public int deposited { get; set; }
        public string result { get; set; }

        public string Usernameclient { get; set; }
        public string Msg { get; set; }
        public long Cmygolds { get; set; }
        public int Rollid { get; set; }
        public string Ntype { get; set; }
    }
}

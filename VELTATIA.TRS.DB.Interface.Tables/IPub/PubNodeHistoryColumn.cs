namespace VELTATIA.TRS.DB.Interface.Tables.IPub
{
    /// <summary> PubNodeHistoryColumn constants. </summary>
    public class PubNodeHistoryColumn
    {
        /// <summary> Primary Key. </summary>
        public const string HistoryKey = "HistoryKey";
        /// <summary> Foreign Key of Node. </summary>
        public const string TreeNodeKey = "TreeNodeKey";
        /// <summary> Key in URIs_Ipub_ActionCode table. </summary>
        public const string ActionCode = "ActionCode";
        /// <summary> User Name. </summary>
        public const string UserName = "UserName";
        /// <summary> Date of Action. </summary>
        public const string ActionDate = "ActionDate";
        /// <summary> Reason for Change. </summary>
        public const string ReasonForChange = "ReasonForChange";
        /// <summary> String resource id. </summary>
        public const string StringResourceId = "StringResourceId";
        /// <summary> String resource Param 0. </summary>
        public const string Param0 = "Param0";
        /// <summary> String resource Param 1. </summary>
        public const string Param1 = "Param1";
        /// <summary> String resource Param 2. </summary>
        public const string Param2 = "Param2";
        /// <summary> String resource Param 3. </summary>
        public const string Param3 = "Param3";
        /// <summary> String resource Param 4. </summary>
        public const string Param4 = "Param4";
        /// <summary> String resource Param 5. </summary>
        public const string Param5 = "Param5";
    }
}

namespace Drasazo.Applicare.DotNetAgent.Core.Model
{
    /// <summary>
    /// The data element of an alert definition; each member is a child element of the same name.
    /// </summary>
    public class AlertDef
    {
        public string name { get; set; }
        public string condition { get; set; }
        public string subSystem { get; set; }
        public string property { get; set; }
        public string checkVal { get; set; }
        public string desc { get; set; }
        public string server { get; set; }
        public int successfulChecksThreshold { get; set; }
        public int autoClearThreshold { get; set; }
        public int monitorCheckInterval { get; set; }
    }
}

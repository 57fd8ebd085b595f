/*
 * Holds a trustee's display name and SID as a pair; the parameterless constructor and Clear both
 * set each to the empty string rather than null.
 */
namespace SetACL_Studio.ACLEditor.Models
{
    /// <summary>
    /// Wrapper for name and SID
    /// </summary>
    public class Trustee
    {
        public string Name { get; set; }
        public string SID { get; set; }
        
        public Trustee()
        {
            this.Name = "";
            this.SID = "";
        }
        
        public Trustee(string name, string sid)
        {
            this.Name = name;
            this.SID = sid;
        }
        
        public void Clear()
        {
            this.Name = "";
            this.SID = "";
        }
    }
}

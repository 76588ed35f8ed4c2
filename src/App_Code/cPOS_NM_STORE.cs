/*
 * Holds a store number, the name looked up for it, and two other strings.
 */
namespace dblib
{
    public class cPOS_NM_STORE
    {
        public string MsgId { get; set; }
        public string NO_STORE { get; set; }
        public string NM_STORE { get; set; }
        public string KEY_TEXT { get; set; }
    }
}

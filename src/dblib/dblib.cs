using System;

namespace dblib
{
    public class cPOS_NM_STORE
    {
        public String MsgId { get; set; }
        public String NO_STORE { get; set; }
        public String NM_STORE { get; set; }
        public String KEY_TEXT { get; set; }
    }

    public class cSYS_PROCDAT
    {
        public String PROC_TEXT { get; set; }
    }
}

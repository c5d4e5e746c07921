/*
 * Plain field-only records that mainfunc's store-name and procedure-text lookups fill.
 */
using System;

namespace dblib
{
    public class cPOS_NM_STORE
    {
        public String MsgId, NO_STORE, NM_STORE, KEY_TEXT;
    }

    public class cSYS_PROCDAT
    {
        public String PROC_TEXT;
    }
}

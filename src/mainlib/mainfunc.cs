/*
 * Wraps the ERP database in small lookup and write methods that all go through ExecuteSql with
 * positional @P0, @P1 parameters. Lookups ask for a scalar and pass it through ISDBNULLT, so a
 * missing row and a database null both come back as an empty string. GetTranSaleDate copies a
 * transaction's lines into POS_saletmpdat under a fresh key and returns that key, or an empty
 * string when it copies nothing. rtnInvoiceSave inserts or deletes the matching POS_invodat row.
 * Each call opens and disposes its own connection, so calls share no state.
 */
using System;
using System.Configuration;
using System.Data.Common;

namespace mainlib
{
    public class mainfunc
    {
        /// <summary>
        /// Null and DBNull both map to an empty string, so callers cannot tell a missing row from
        /// an empty value.
        /// </summary>
        public String ISDBNULLT(object oValue)
        {
            if (oValue == null || oValue == DBNull.Value)
                return String.Empty;
            return oValue.ToString();
        }

        public String GetUserNO_STORE(String sUserId)
        {
            return ISDBNULLT(ExecuteSql(true, "select NO_STORE from SYS_USERDAT where USER_ID = @P0", sUserId));
        }

        public String GetUserNO_STORE_HQ(String sUserId)
        {
            return ISDBNULLT(ExecuteSql(true, "select NO_STORE_HQ from SYS_USERDAT where USER_ID = @P0", sUserId));
        }

        public int CheckUserMenu(String sUserId, String sProcId)
        {
            // Zero means the user has no menu entry for that procedure.
            return Convert.ToInt32(ExecuteSql(true, "select count(*) from SYS_USERMENU where USER_ID = @P0 and PROC_ID = @P1", sUserId, sProcId));
        }

        public dblib.cPOS_NM_STORE GetPOS_NM_STORE(dblib.cPOS_NM_STORE ps)
        {
            // Fills the name into the object passed in and returns that same object; an unknown
            // store leaves NM_STORE empty.
            ps.NM_STORE = ISDBNULLT(ExecuteSql(true, "select NM_STORE from POS_storedat where NO_STORE = @P0", ps.NO_STORE));
            return ps;
        }

        public dblib.cSYS_PROCDAT GetProcText(String sProcId)
        {
            dblib.cSYS_PROCDAT ss = new dblib.cSYS_PROCDAT();
            ss.PROC_TEXT = ISDBNULLT(ExecuteSql(true, "select PROC_TEXT from SYS_PROCDAT where PROC_ID = @P0", sProcId));
            return ss;
        }

        public String GetTranSaleDate(String sECRNO, String sSYSDATE, Int32 iTRNCOUNT, String sCOMCODE)
        {
            // The "N" format gives 32 hex digits without hyphens; this key tags every row copied
            // below.
            String sMsgId = Guid.NewGuid().ToString("N");
            int iRows = (int)ExecuteSql(false, "insert into POS_saletmpdat select @P0, SEQ, ITEM_NM, QTY, AMT from POS_trndat"
                + " where ECR_NO = @P1 and SYS_DATE = @P2 and TRN_COUNT = @P3 and COMCODE = @P4", sMsgId, sECRNO, sSYSDATE, iTRNCOUNT, sCOMCODE);
            if (iRows == 0)
                return String.Empty;
            return sMsgId;
        }

        public int rtnInvoiceSave(String sMode, String sECRNO, String sSYSDATE, Int32 iTRNCOUNT, String sCOMCODE)
        {
            String sSql = "delete from POS_invodat where ECR_NO = @P0 and SYS_DATE = @P1 and TRN_COUNT = @P2 and COMCODE = @P3";
            // Any mode other than exactly "INSERT", including null or lowercase, deletes.
            if (sMode == "INSERT")
                sSql = "insert into POS_invodat values (@P0, @P1, @P2, @P3)";
            // Returns 0 when at least one row was affected and 1 when none was.
            if ((int)ExecuteSql(false, sSql, sECRNO, sSYSDATE, iTRNCOUNT, sCOMCODE) > 0)
                return 0;
            return 1;
        }

        private object ExecuteSql(bool bScalar, String sSql, params object[] oParams)
        {
            ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["ERP"];
            using (DbConnection cn = DbProviderFactories.GetFactory(cs.ProviderName).CreateConnection())
            {
                cn.ConnectionString = cs.ConnectionString;
                cn.Open();
                DbCommand cmd = cn.CreateCommand();
                cmd.CommandText = sSql;
                // Names follow argument order, so the first extra argument binds to @P0, the
                // second to @P1, and so on.
                for (int i = 0; i < oParams.Length; i++)
                {
                    DbParameter p = cmd.CreateParameter();
                    p.ParameterName = "@P" + i;
                    p.Value = oParams[i];
                    cmd.Parameters.Add(p);
                }
                // ExecuteScalar gives the first column of the first row, or null when there is
                // none; ExecuteNonQuery gives the affected row count, which callers cast to int.
                if (bScalar)
                    return cmd.ExecuteScalar();
                return cmd.ExecuteNonQuery();
            }
        }
    }
}

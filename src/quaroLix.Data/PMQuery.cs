using System;
using System.Data;
using WipReference;

namespace quaroLix.Data
{
	/// <summary>Look-ups of the PM pages: the alarm modules a user may use and their alarm types.</summary>
	public class PMQuery : quaroLixQuery
	{
		public PMQuery(Query query, object culture) : base(query, culture) { }

		/// <summary>SEC_RIGHT_SID, GROUPRIGHTS of the ALMModule rights held by a group of the user.</summary>
		public DataView GetUserAllAvailableAlmModule(string user)
		{
			return Query.DoQuery("SELECT DISTINCT A.SEC_RIGHT_SID, A.GROUPRIGHTS FROM MES_SEC_RIGHT A, MES_SEC_GRP_USER C, MES_SEC_GRP_RIGHT D" +
				" WHERE C.SEC_USER_PRFL_SID = @user AND C.SEC_GRP_SID = D.SEC_GRP_SID AND D.SEC_RIGHT_SID = A.SEC_RIGHT_SID" +
				" AND A.CLASS = 'ALMModule' ORDER BY A.GROUPRIGHTS", "@user", user);
		}

		/// <summary>SID, TYPE of the enabled alarm types of a module.</summary>
		public DataView GetAlmModuleAllEnableAlmType(string secRightSid)
		{
			return Query.DoQuery("SELECT ALM_TYPE_SID AS SID, TYPE FROM MES_ALM_TYPE WHERE SEC_RIGHT_SID = @sid AND UPPER(STATUS) = 'ENABLE' ORDER BY TYPE",
				"@sid", secRightSid);
		}
	}
}

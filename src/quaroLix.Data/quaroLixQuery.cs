using System;
using System.Data;
using WipReference;

namespace quaroLix.Data
{
	/// <summary>Look-ups shared by the pages: function titles and number checks.</summary>
	public class quaroLixQuery
	{
		protected readonly Query Query;

		public quaroLixQuery(Query query, object culture)
		{
			Query = query;
		}

		/// <summary>The title of a function in a culture; "" when there is none.</summary>
		public string GetFunName(string funName, string cultureName)
		{
			DataView dv = Query.DoQuery("SELECT TITLE FROM MES_SYS_FUNCTION WHERE FUNCTIONNAME = @fun AND CULTURE = @culture",
				"@fun", funName, "@culture", cultureName);
			return dv == null ? "" : dv[0]["TITLE"].ToString();
		}

		/// <summary>True when value is a whole number.</summary>
		public static bool IsInt(string value)
		{
			long result;
			return value != null && long.TryParse(value.Trim(), out result);
		}
	}
}

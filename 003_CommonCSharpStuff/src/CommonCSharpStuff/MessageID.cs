using System;


namespace SmtpComponent_MessageID
{

	public static class MessageID
	{
		//	A new unique message id "unique-part@domain", without the angle brackets
		public static string CreateMessageID_NoBrackets(string sDomain)
		{
			string sUniquePart = DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "." + Guid.NewGuid().ToString("N");

			return sUniquePart + "@" + sDomain;
		}
	}
}

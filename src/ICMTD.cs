using System;

namespace VeltaNor
{
	/// <summary>
	/// The calls the Outlook add-in makes on RemoteCMTD over .NET Remoting.
	/// </summary>
	public interface ICMTD
	{
		String userFolder();
		bool alive();
		int sendItem(String subjectAndItem);
	}
}

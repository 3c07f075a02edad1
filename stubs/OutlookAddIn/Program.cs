// Stand-in for the Outlook add-in, which these machines cannot run. It does the add-in's part
// over .NET Remoting: copies a mail file into the program's files folder as email<N>.msg, with N
// taken from NextItemNum there, and sends the item to the running program.
// Usage: OutlookAddIn.exe <subject> <mail file> [port]
using System;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using VeltaNor;

namespace OutlookAddIn
{
	public class Program
	{
		public static int Main(String[] args)
		{
			if(args.Length < 2)
			{
				Console.Error.WriteLine("Usage: OutlookAddIn.exe <subject> <mail file> [port]");
				return 2;
			}
			String subject = args[0];
			String mailFile = args[1];
			int port = (args.Length > 2 ? Int32.Parse(args[2]) : 8027);
			if(!File.Exists(mailFile))
			{
				Console.Error.WriteLine("No such file: " + mailFile);
				return 1;
			}

			ChannelServices.RegisterChannel(new TcpClientChannel(), false);
			ICMTD cmtd = (ICMTD) Activator.GetObject(typeof(ICMTD), "tcp://localhost:" + port + "/remoteCMTD");
			String folder;
			try
			{
				cmtd.alive();
				folder = cmtd.userFolder();
			}
			catch(Exception)
			{
				Console.Error.WriteLine("The to-do program is not running on port " + port + ".");
				return 1;
			}

			String numberFile = Path.Combine(folder, "NextItemNum");
			int number = Int32.Parse(File.ReadAllText(numberFile).Trim());
			String copy = Path.Combine(folder, "email" + number + ".msg");
			File.Copy(mailFile, copy, true);
			File.WriteAllText(numberFile, (number + 1) + Environment.NewLine);
			cmtd.sendItem(subject + "////" + number);
			Console.WriteLine("Sent \"" + subject + "\" as item " + number + ", saved as " + copy);
			return 0;
		}
	}
}

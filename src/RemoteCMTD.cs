using System;

namespace VeltaNor
{
	public class RemoteEventArgs : EventArgs
	{
		private ToDoItem item;
		
		public RemoteEventArgs(ToDoItem item)
		{
			this.item = item;
		}
		
		public ToDoItem Item
		{
				get {return this.item;}
		}
	}
		
	public class RemoteCMTD : MarshalByRefObject, ICMTD
	{
		public delegate void RemoteEventHandler(object sender, RemoteEventArgs e);

		public event RemoteEventHandler RemoteEvent;
		/// <summary>
		/// Static, so every instance shares one Folder value, including an instance created by
		/// remoting activation.
		/// </summary>
		private static String folder;

		public RemoteCMTD()
		{
			
		}

		public String Folder
		{
			set { folder = value; }
			get { return folder; }
		}
		
		/// <summary>
		/// A null lease never expires, so the remoted object stays alive while clients are idle.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
			
		public String userFolder()
		{
			return folder;
		}

		public bool alive()
		{
			return true;
		}
		
		public int sendItem(String subjectAndItem)
		{
			// let's decode the string we got
			// since we can use strings we pass the subject and filename
			// seperated by four slashes (////)
			// create a single item and pass it on
			String subject;
			String item;
			int pos;
			
			// Input must contain "////". For "Lunch////msg.eml" the subject is "Lunch" and the
			// file is "msg.eml". Only the first separator splits.
			pos = subjectAndItem.IndexOf("////");
			subject = subjectAndItem.Substring(0, pos);
			item = subjectAndItem.Substring(pos+4);
		
			ToDoItem myitem = new ToDoItem(ToDoItem.TYPE_EMAIL, subject, false, 0, false, false);
			myitem.FileName = item;
		
			// create our event arguments object
			RemoteEventArgs events = new RemoteEventArgs(myitem);

			// fire our event
			if(RemoteEvent != null)
			{
				RemoteEvent(this, events);
			}
			
			return 0;			
			
		}

	}
}

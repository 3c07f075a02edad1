using System;

namespace VeltaNor 
{
	[Serializable]
	
	public class ToDoItem : IComparable 
	{
		public const int TYPE_TODO = 0;
		public const int TYPE_EMAIL = 1;
		
		private int		type				= TYPE_TODO;
		private String	text				= null;
		private bool	hasChildren			= false;
		private int		level				= 0;
		private bool	isExpanded			= true;
		private bool	isChecked			= false;
		private	int		ledColor			= 0;
		private DateTime	dateMarkedComplete;
		private bool	markedForDelete		= false;
		private String fileName				= "";
		
		/// <summary>
		/// Leaves dateMarkedComplete at DateTime.MinValue, so items built this way sort before any
		/// item given a real time.
		/// </summary>
		public ToDoItem() 
		{
		}

		public ToDoItem(int type, String text, bool hasChildren, int level, bool isExpanded, bool isChecked)
		{
			this.type = type;
			this.text = text;
			this.hasChildren = hasChildren;
			this.level = level;
			this.isExpanded = isExpanded;
			this.isChecked = isChecked;
			// The completion time starts at the moment of construction until DateMarkedComplete is
			// set.
			this.dateMarkedComplete = DateTime.Now;
			this.markedForDelete = false;
			this.ledColor = 0;
		}				

			
		public void dump()
		{
			Console.Out.Write("type='"+type+"', ");
			Console.Out.Write("text='"+text+"', ");
			Console.Out.Write("hasChildren="+hasChildren+", ");
			Console.Out.Write("level="+level+", ");
			Console.Out.Write("isExpanded="+isExpanded+", ");
			Console.Out.Write("isChecked="+isChecked+", ");
			Console.Out.Write("dateMarkedComplete="+dateMarkedComplete+", ");
			Console.Out.WriteLine("markedForDelete="+markedForDelete);
			Console.Out.WriteLine("ledColor="+ledColor);
		}

		public void markForDelete()
		{
			markedForDelete = true;
		}

		public bool isMarkedForDelete()
		{
			return markedForDelete;
		}
		
		public String Text
		{
			set { text = value; }
			get { return text; }
		}
	
		public bool HasChildren
		{
			set { hasChildren = value; }
			get { return hasChildren; }
		}

		public int Level
		{
			set { level = value; }
			get { return level; }
		}

		public bool IsExpanded
		{
			set { isExpanded = value; }
			get { return isExpanded; }
		}

		public bool IsChecked
		{
			set { isChecked = value; }
			get { return isChecked; }
		}

		public DateTime DateMarkedComplete
		{
			set { dateMarkedComplete = value; }
			get { return dateMarkedComplete; }
		}

		public int LedColor
		{
			set { ledColor = value; }
			get { return ledColor; }
		}

		public int Type
		{
			get {return type;}
			set {type = value;}
		}
		
		public String FileName
		{
			get {return fileName;}
			set {fileName = value;}
		}
		
		public int CompareTo(Object obj)
		{
			DateTime me = this.dateMarkedComplete;
			ToDoItem other = (ToDoItem)obj;
			DateTime him = other.DateMarkedComplete;
	
			return me.CompareTo(him);
		}
		
	}
}

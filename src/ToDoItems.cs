using System;
using System.Xml;
using System.Collections;

namespace VeltaNor 
{
	[Serializable]

	public class ToDoItems 
	{
		public ArrayList list;
			
		public ToDoItems() 
		{
			list = new ArrayList();
		}

		public void add(ToDoItem item)
		{
			list.Add(item);
		}

		public void sort()
		{
			list.Sort();
		}

		public bool store(String fileName)
		{
			return saveXML(fileName);
		}

		public static ToDoItems load(String fileName)
		{
			// A null or empty name gives an empty collection without touching the disk.
			if(fileName == null || fileName.Length == 0)
			{
				return new ToDoItems();
			}
			
			return loadXML(fileName);
		}

		private bool saveXML(String fileName)
		{
			XmlTextWriter xmlWriter = null;
			
			try 
			{
				xmlWriter = new XmlTextWriter(fileName, null);
			} 
			catch(Exception) 
			{
				// Only a failure to open the writer is reported as false. An exception while
				// writing still closes the writer in finally and then propagates.
				return false;
			}
			
			try
			{
				xmlWriter.Formatting = Formatting.Indented;
				xmlWriter.WriteStartElement("ToDoItems");
			
				foreach(ToDoItem item in list)
				{
					xmlWriter.WriteStartElement("ToDoItem");				
				
					xmlWriter.WriteElementString("Type", item.Type.ToString());
					xmlWriter.WriteElementString("Text", item.Text);
					xmlWriter.WriteElementString("HasChildren", item.HasChildren.ToString());
					xmlWriter.WriteElementString("Level", item.Level.ToString());
					xmlWriter.WriteElementString("IsExpanded", item.IsExpanded.ToString());
					xmlWriter.WriteElementString("IsChecked", item.IsChecked.ToString());
					// Written in the round-trip format, which DateTime.Parse reads in any culture.
					xmlWriter.WriteElementString("DateMarkedComplete", item.DateMarkedComplete.ToString("o"));
					xmlWriter.WriteElementString("LedColor", item.LedColor.ToString());
					xmlWriter.WriteElementString("FileName", item.FileName.ToString());
				
					xmlWriter.WriteEndElement();	// End of element "ToDoItem"
				}
			
				xmlWriter.WriteEndElement();	// End of element "ToDoItems"
			}
			finally
			{
				xmlWriter.Close();
			}
			
			return true;
		}

		
		private static ToDoItems loadXML(String fileName)
		{
			ToDoItems toDoItems = new ToDoItems();
			
			XmlTextReader xmlReader = new XmlTextReader(fileName);
			xmlReader.DtdProcessing = DtdProcessing.Ignore;
			
			ToDoItem item = null;

			try
			{
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element)
					{
						if (xmlReader.LocalName.Equals("ToDoItem"))
						{
							if(item != null)
							{
								toDoItems.add(item);
							}
							item = new ToDoItem();
						}
						
						if (xmlReader.LocalName.Equals("Type"))
						{
							item.Type = Int32.Parse(xmlReader.ReadString());
						}
						
						if (xmlReader.LocalName.Equals("Text"))
						{
							item.Text = xmlReader.ReadString();
						}
						
						if (xmlReader.LocalName.Equals("HasChildren"))
						{
							item.HasChildren = Boolean.Parse(xmlReader.ReadString());
						}

						if (xmlReader.LocalName.Equals("Level"))
						{
							item.Level = Int32.Parse(xmlReader.ReadString());
						}
						
						if (xmlReader.LocalName.Equals("IsExpanded"))
						{
							item.IsExpanded = Boolean.Parse(xmlReader.ReadString());
						}

						if (xmlReader.LocalName.Equals("IsChecked"))
						{
							item.IsChecked = Boolean.Parse(xmlReader.ReadString());
						}
						
						if (xmlReader.LocalName.Equals("DateMarkedComplete"))
						{
							item.DateMarkedComplete = DateTime.Parse(xmlReader.ReadString(), null, System.Globalization.DateTimeStyles.RoundtripKind);
						}

						if (xmlReader.LocalName.Equals("LedColor"))
						{
							item.LedColor = Int32.Parse(xmlReader.ReadString());
						}
						
						if (xmlReader.LocalName.Equals("FileName"))
						{
							item.FileName = xmlReader.ReadString();
						}
					}
				}
				
				if(item != null)
				{
					toDoItems.add(item);
				}
			}
			catch(System.IO.FileNotFoundException e)
			{
				// Only this exception is caught, and the items collected so far are returned.
				// Parse errors propagate after the reader is closed.
				Console.Write(e);
			}
			finally
			{
				xmlReader.Close();
			}
			
			return toDoItems;
		}


		
			
		public void checkAll()
		{
			foreach(ToDoItem item in list)
			{
				item.IsChecked = true;
			}
		}
		
		public void uncheckAll()
		{
			foreach(ToDoItem item in list)
			{
				item.IsChecked = false;
			}
		}
	}
}

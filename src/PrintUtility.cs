using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace VeltaNor
{
	/// <summary>
	/// Prints a tree under a heading: every item indented by its level, with its check box, in
	/// the font and colour the tree shows it in. Items that do not fit go on the next page.
	/// </summary>
	public class PrintUtility
	{
		private const int INDENT = 20;

		private TreeView treeView;
		private String heading;
		private ArrayList nodes = new ArrayList();
		private int nextNode;

		public void PrintPreviewTree(TreeView treeView, String heading)
		{
			PrintPreviewDialog dlg = new PrintPreviewDialog();
			dlg.Document = newDocument(treeView, heading);
			dlg.ShowDialog();
		}

		public void PrintTree(TreeView treeView, String heading)
		{
			PrintDocument doc = newDocument(treeView, heading);
			PrintDialog dlg = new PrintDialog();
			dlg.Document = doc;
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				doc.Print();
			}
		}

		private PrintDocument newDocument(TreeView treeView, String heading)
		{
			this.treeView = treeView;
			this.heading = heading;
			PrintDocument doc = new PrintDocument();
			doc.BeginPrint += new PrintEventHandler(doc_BeginPrint);
			doc.PrintPage += new PrintPageEventHandler(doc_PrintPage);
			return doc;
		}

		private void addNodes(TreeNodeCollection nodeList)
		{
			foreach(TreeNode node in nodeList)
			{
				nodes.Add(node);
				addNodes(node.Nodes);
			}
		}

		private void doc_BeginPrint(object sender, PrintEventArgs e)
		{
			nodes.Clear();
			addNodes(treeView.Nodes);
			nextNode = 0;
		}

		private void doc_PrintPage(object sender, PrintPageEventArgs e)
		{
			Graphics g = e.Graphics;
			float left = e.MarginBounds.Left;
			float y = e.MarginBounds.Top;
			if(nextNode == 0)
			{
				Font headingFont = new Font(treeView.Font.FontFamily, 12, FontStyle.Bold);
				g.DrawString(heading, headingFont, Brushes.Black, left, y);
				y += 2 * headingFont.GetHeight(g);
			}
			while(nextNode < nodes.Count)
			{
				TreeNode node = (TreeNode) nodes[nextNode];
				Font font = (node.NodeFont != null ? node.NodeFont : treeView.Font);
				float height = font.GetHeight(g);
				if(y + height > e.MarginBounds.Bottom)
				{
					e.HasMorePages = true;
					return;
				}
				float x = left + node.Level * INDENT;
				// The check box is drawn as a ballot box character, checked or not.
				g.DrawString(node.Checked ? "\u2611" : "\u2610", treeView.Font, Brushes.Black, x, y);
				Color color = (node.ForeColor.IsEmpty ? Color.Black : node.ForeColor);
				g.DrawString(node.Text, font, new SolidBrush(color), x + INDENT, y);
				y += height;
				nextNode++;
			}
			e.HasMorePages = false;
		}
	}
}

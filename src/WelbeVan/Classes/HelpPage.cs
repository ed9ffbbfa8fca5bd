/*
 * Models the help content as a tree of pages, each keyed by culture, issue and name, and reads or
 * writes the whole tree as one XML file with XmlSerializer. Parent is not serialized, so
 * LoadFromXml calls FillParent to rebuild the upward links that GetHierachyStack walks. Lookups
 * search the tree recursively. A miss returns a new empty page rather than null, and callers test
 * it with IsEmpty. StringOfParams packs the three keys as "culture/issue/name" and parses them
 * back. The window's tree view stores that same string to map its items back to pages.
 */
namespace WelbeVan.Classes
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Windows;

	/// <summary>
	/// Serialized as the HelpPage root element. Culture, Issue, Name and Title become attributes
	/// and Children is written as nested elements, so a whole tree round-trips through one file.
	/// </summary>
	[XmlRootAttribute(Namespace = "help.brirarel.com", ElementName = "HelpPage", IsNullable = false)]
	public class HelpPage : INotifyPropertyChanged, IEquatable<HelpPage>
	{
		#region Page Params

		[XmlAttribute]
		public String Culture { get; set; }
		[XmlAttribute]
		public String Issue { get; set; }
		[XmlAttribute]
		public String Name { get; set; }
		[XmlAttribute]
		public String Title { get; set; }

		// Properties excluded from xml serialization
		[XmlIgnore]
		public HelpPage Parent { get; set; }
		[XmlIgnore]
		public int Layer { get; set; }

		#endregion

		#region Children

		/// <summary>
		/// Direct subpages, each with its own Children, forming the tree that the lookups, the
		/// title search and FillParent walk recursively.
		/// </summary>
		public List<HelpPage> Children { get; set; }

		#endregion

		#region Initializations

		/// <summary>
		///  fully params initialization constructor
		/// </summary>
		public HelpPage(String culture, String issue, String name, String title)
		{
			try
			{
				this.Culture = culture;
				this.Issue = issue;
				this.Name = name;
				this.Title = title;
				this.Parent = null;
				this.Layer = 0;
				// The full constructor and the parameterless one that chains to it both start with
				// an empty, non-null Children list, which the recursive methods iterate without a
				// null check.
				this.Children = new List<HelpPage>();
			}
			catch
			{
			}
		}

		/// <summary>
		/// standart struct initialization
		/// </summary>
		public HelpPage()
			: this(String.Empty, String.Empty, String.Empty, String.Empty)
		{ }

		/// <summary>
		/// initialization on string
		/// </summary>
		/// <param name="paramString">string in format "culture/issue/name";</param>
		public HelpPage(String paramString)
		{
			try
			{
				// Parsing and normalising are done by the StringOfParams setter, so
				// "en/setup/install.htm" yields Culture "en", Issue "setup" and Name "install".
				this.StringOfParams = paramString;
			}
			catch
			{
			}
		}

		public Boolean IsEmpty
		{
			get
			{
				try
				{
					// Title is not considered, so a page with only a title still counts as empty.
					// Any exception, such as a null Children list, makes the page report as not
					// empty.
					return String.IsNullOrWhiteSpace(this.Culture)
						&& String.IsNullOrWhiteSpace(this.Issue)
						&& String.IsNullOrWhiteSpace(this.Name)
						&& this.Children.Count == 0;
				}
				catch { return false; }
			}
		}

		#endregion

		#region Serialization

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// save object to xml file
		/// </summary>
		/// <param name="xmlFilePath">file</param>
		/// <returns>true if the file was written</returns>
		public Boolean SaveToXml(String xmlFilePath)
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(HelpPage));
				TextWriter writer = new StreamWriter(xmlFilePath);
				// Any failure, from opening the path to serializing, is reported as false rather
				// than thrown.
				serializer.Serialize(writer, this);
				writer.Close();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// load object from xml file
		/// </summary>
		public static HelpPage LoadFromXml(String xmlFilePath)
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(HelpPage));
				FileStream fileStream = new FileStream(xmlFilePath, FileMode.Open);
				TextReader reader = new StreamReader(fileStream);
				HelpPage helpPage = (HelpPage)serializer.Deserialize(reader);
				reader.Close();

				try
				{
					// Parent is XmlIgnore, so the links are rebuilt after every load. Without them
					// GetHierachyStack stops at the page itself.
					helpPage.FillParent();
				}
				catch { }

				if (helpPage != null)
				{
					return helpPage;
				}
			}
			catch
			{
			}

			// A missing or malformed file gives a new empty page, never null.
			return new HelpPage();
		}

		#endregion

		#region Get Items Methods

		public List<String> AllCultures
		{
			get
			{
				try
				{
					List<String> result = new List<string>();
					// Collects the distinct cultures of direct children only, in order of first
					// appearance and without trimming.
					for (int i = 0; i < this.Children.Count; i++)
					{
						String culture = this.Children[i].Culture;
						if (result.IndexOf(culture) < 0)
						{
							result.Add(culture);
						}
					}
					return result;
				}
				catch
				{
					return new List<string>();
				}
			}
		}

		public List<String> GetIssuesForCultureFromChildren(String culture)
		{
			try
			{
				List<String> result = new List<string>();
				foreach (HelpPage child in this.Children)
				{
					if (child.Culture == culture)
					{
						// Issues are trimmed and blank ones skipped before the duplicate check. An
						// exception on any child returns an empty list instead of a partial one.
						String issue = child.Issue.Trim();
						if (!String.IsNullOrWhiteSpace(issue))
						{
							if (!result.Contains(issue))
							{
								result.Add(issue);
							}
						}
					}
				}

				return result;
			}
			catch
			{
				return new List<string>();
			}
		}

		public List<HelpPage> GetPagesForCultureIssueFromChildren(String culture, String issue)
		{
			try
			{
				List<HelpPage> result = new List<HelpPage>();
				foreach (HelpPage child in this.Children)
				{
					// Exact, case-sensitive match on both keys, over direct children only. Unlike
					// the issue list above, no trimming is applied.
					if (child.Culture == culture && child.Issue == issue)
					{
						result.Add(child);
					}
				}

				return result;
			}
			catch
			{
				return new List<HelpPage>();
			}
		}

		public HelpPage GetPageByParams(HelpPage paramPage)
		{
			if (paramPage.IsEmpty)
			{
				return new HelpPage();
			}

			try
			{
				return this.GetPageByParams(paramPage.Culture, paramPage.Issue, paramPage.Name);
			}
			catch
			{
				return new HelpPage();
			}
		}

		public HelpPage GetPageByParamString(String paramString)
		{
			try
			{
				// Five characters is the shortest form that holds three keys, such as "a/b/c".
				if (!String.IsNullOrWhiteSpace(paramString) && paramString.Length >= 5)
				{
					int first = paramString.IndexOf("/");
					int second = paramString.IndexOf("/", first + 1);

					// Splits on the first two slashes. For example, "en/setup/install" gives first
					// 2 and second 8, hence "en", "setup" and "install". A string with fewer than
					// two slashes makes Substring throw and ends as an empty page. Unlike the
					// StringOfParams setter, nothing here removes whitespace or strips ".htm", and
					// any later slash stays part of the name.
					return this.GetPageByParams(paramString.Substring(0, first), paramString.Substring(first + 1, second - first - 1), paramString.Substring(second + 1));
				}
			}
			catch
			{
			}

			return new HelpPage();
		}

		public HelpPage GetPageByParams(String culture, String issue, String name)
		{
			try
			{
				// All three keys are required, so a partial key never matches.
				if (String.IsNullOrWhiteSpace(culture) || String.IsNullOrWhiteSpace(issue) || String.IsNullOrWhiteSpace(name))
				{
					return new HelpPage();
				}

				// A node with a blank culture or a blank issue is only a container and is
				// descended into. A node whose culture or issue differs prunes its whole subtree.
				if (!String.IsNullOrWhiteSpace(this.Culture))
				{
					if (this.Culture != culture)
					{
						return new HelpPage();
					}
					if (!String.IsNullOrWhiteSpace(this.Issue))
					{
						if (this.Issue != issue)
						{
							return new HelpPage();
						}
						// Only a node with both culture and issue set can return itself, so a hit
						// is never an empty page.
						if (this.Name == name)
						{
							return this;
						}
					}
				}

				// Depth-first in child order; the first non-empty result wins.
				for (int i = 0; i < this.Children.Count; i++)
				{
					HelpPage foundPage = this.Children[i].GetPageByParams(culture, issue, name);
					if (!foundPage.IsEmpty)
					{
						return foundPage;
					}
				}
			}
			catch
			{
			}

			return new HelpPage();
		}

		public String FileNameHtm
		{
			get
			{
				try
				{
					// Name "install" gives "install.htm". The path properties below build on it
					// with Path.Combine, giving "en\setup\install.htm" on Windows for culture "en"
					// and issue "setup".
					return this.Name + ".htm";
				}
				catch
				{
					return String.Empty;
				}
			}
		}

		public String PathIssueFileNameHtm
		{
			get
			{
				try
				{
					// Path.Combine throws on a null Issue, which the catch turns into an empty
					// string. A blank Issue just yields the file name.
					return Path.Combine(this.Issue, this.FileNameHtm);
				}
				catch
				{
					return String.Empty;
				}
			}
		}

		public String PathCultureIssueFileNameHtm
		{
			get
			{
				try
				{
					return Path.Combine(this.Culture, this.PathIssueFileNameHtm);
				}
				catch
				{
					return String.Empty;
				}
			}
		}

		public String PathCultureIssueFolder
		{
			get
			{
				try
				{
					return Path.Combine(this.Culture, this.Issue);
				}
				catch
				{
					return String.Empty;
				}
			}
		}
		#endregion

		#region string methods

		/// <summary>
		/// string in format "culture/issue/name"
		/// </summary>
		public String StringOfParams
		{
			get
			{
				try
				{
					// An empty page gives "//".
					return Culture + "/" + Issue + "/" + Name;
				}
				catch
				{
					return String.Empty;
				}
			}

			set
			{
				try
				{
					// The surrounding slashes put a separator at both ends, so null or empty input
					// collapses to nothing and every segment is followed by a slash.
					String str = "/" + value + "/";

					// Spaces and these control characters are removed anywhere in the string, not
					// just at the ends.
					str = str.Replace(" ", "");
					str = str.Replace("\0", "");
					str = str.Replace("\t", "");
					str = str.Replace("\r", "");
					str = str.Replace("\n", "");

					// A loop is needed because a single Replace turns "///" into "//".
					while (str.IndexOf("//") >= 0)
					{
						str = str.Replace("//", "/");
					}

					while (str.Length > 0 && str.Substring(0, 1).Equals("/"))
					{
						str = str.Remove(0, 1);
					}

					List<String> splitted = new List<string>();

					// After collapsing there are no empty segments, and the trailing slash adds
					// none.
					while (str.Length > 0)
					{
						int index = str.IndexOf("/");
						if (index < 0)
						{
							splitted.Add(str);
							str = String.Empty;
						}
						else
						{
							splitted.Add(str.Substring(0, index));
							str = str.Remove(0, index + 1);
						}
					}

					String name = String.Empty;
					// Three or more segments fill culture, issue and name and ignore the rest. Two
					// segments give issue and name with an empty culture. One segment gives only a
					// name.
					if (splitted.Count > 2)
					{
						this.Culture = splitted[0];
						this.Issue = splitted[1];
						name = splitted[2];
					}
					else
					{
						if (splitted.Count == 2)
						{
							this.Culture = String.Empty;
							this.Issue = splitted[0];
							name = splitted[1];
						}
						else
						{
							this.Culture = String.Empty;
							this.Issue = String.Empty;
							if (splitted.Count > 0)
							{
								name = splitted[0];
							}
							else
							{
								name = String.Empty;
							}
						}
					}

					// " en//setup/Install.HTM" becomes "/en/setup/Install.HTM/", splits into en,
					// setup and Install.HTM, and ends with Name "Install".
					if (name.EndsWith(".htm", StringComparison.InvariantCultureIgnoreCase))
					{
						name = name.Substring(0, name.Length - 4);
					}

					this.Name = name;
				}
				catch
				{
				}
			}

		}
		#endregion

		#region search methods

		public List<HelpPage> SearchPagesByTitles(String searchSubstring)
		{
			try
			{
				List<HelpPage> resultList = new List<HelpPage>();

				if (String.IsNullOrWhiteSpace(searchSubstring))
				{
					return resultList;
				}

				// The query is trimmed, lower-cased with the invariant culture and its runs of
				// spaces reduced to one. Titles only get the lower-casing.
				String lowSubstring = searchSubstring.Trim().ToLowerInvariant();
				while (lowSubstring.IndexOf("  ") > 0)
				{
					lowSubstring = lowSubstring.Replace("  ", " ");
				}

				this.SearchPagesByTitlesNormalized(lowSubstring, ref resultList);

				return resultList;
			}
			catch
			{
				return new List<HelpPage>();
			}
		}

		private void SearchPagesByTitlesNormalized(String normalizedSubstring, ref List<HelpPage> resultList)
		{
			try
			{
				// Pre-order: a node is added before its children, and the root itself can match.
				String lowTitle = this.Title.ToLowerInvariant();
				if (lowTitle.IndexOf(normalizedSubstring) >= 0)
				{
					resultList.Add(this);
				}

				for (int i = 0; i < this.Children.Count; i++)
				{
					this.Children[i].SearchPagesByTitlesNormalized(normalizedSubstring, ref resultList);
				}
			}
			catch
			{
			}
		}

		#endregion


		#region stack

		public void FillParent()
		{
			try
			{
				foreach (HelpPage child in this.Children)
				{
					// Links for pages added after this call are not set until it runs again.
					child.Parent = this;
					child.FillParent();
				}
			}
			catch
			{
			}
		}

		public Stack<HelpPage> GetHierachyStack()
		{
			try
			{
				// Pushes the page, then each ancestor up to but not including the first one with a
				// blank Name, so Pop yields the outermost named ancestor first. For a blank-named
				// root above A above B, B's stack pops A, then B.
				Stack<HelpPage> stack = new Stack<HelpPage>();
				HelpPage currentHelpPage = this;
				stack.Push(currentHelpPage);
				while (currentHelpPage.Parent != null && !String.IsNullOrWhiteSpace(currentHelpPage.Parent.Name))
				{
					currentHelpPage = currentHelpPage.Parent;
					stack.Push(currentHelpPage);
				}

				return stack;
			}
			catch
			{
				return new Stack<HelpPage>();
			}
		}

		#endregion

		#region IEquatable

		public bool Equals(HelpPage other)
		{
			try
			{
				// Compares the three keys case-sensitively and ignores Title and tree position. A
				// null argument or a null key of this page yields false.
				return this.Name.Equals(other.Name) && this.Issue.Equals(other.Issue) && this.Culture.Equals(other.Culture);
			}
			catch
			{
				return false;
			}
		}

		#endregion
	}
}

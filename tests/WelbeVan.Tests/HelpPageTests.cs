/*
 * Tests the HelpPage help tree, whose root page has empty parameters and whose children are the
 * top-level pages, one per culture and issue. They check loading the shipped Pages.xml against the
 * Help folder on disk, the save and load round trip, and parsing of parameter strings. They also
 * check lookups, listings, title search and the hierarchy stack on a small tree built in memory.
 */
namespace WelbeVan.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using WelbeVan.Classes;
	using Xunit;

	public class HelpPageTests
	{
		/// <summary>
		/// Children are attached in the order given, and the builder does nothing more. AllHelp
		/// finishes the tree by calling FillParent on the root.
		/// </summary>
		private static HelpPage Page(String culture, String issue, String name, String title, params HelpPage[] children)
		{
			HelpPage page = new HelpPage(culture, issue, name, title);
			page.Children.AddRange(children);
			return page;
		}

		/// <summary>
		/// help set in the shape of Pages.xml: ru-RU with issues 1.0 (nested two deep) and 2.0, en-US with 1.0
		/// </summary>
		private static HelpPage AllHelp()
		{
			// The root has all-empty parameters. Only ru-RU 1.0 has a three-level chain (index,
			// contents, deep), and the depth tests rely on it.
			HelpPage allHelp = Page("", "", "", "",
				Page("ru-RU", "1.0", "index", "Справка",
					Page("ru-RU", "1.0", "contents", "Содержание",
						Page("ru-RU", "1.0", "deep", "Вложенная страница"))),
				Page("ru-RU", "2.0", "index", "Справка 2.0"),
				Page("en-US", "1.0", "index", "Help",
					Page("en-US", "1.0", "contents", "Contents and Search")));
			// This is called once, after every child is attached, so it covers the whole tree.
			allHelp.FillParent();
			return allHelp;
		}

		[Fact]
		public void ShippedHelpLoadsWithAFolderForEachIssueAndAPageFileForEachPage()
		{
			// The shipped Help folder must be copied next to the test binaries, or this test
			// fails.
			String helpDir = Path.Combine(AppContext.BaseDirectory, "Help");
			HelpPage allHelp = HelpPage.LoadFromXml(Path.Combine(helpDir, "Pages.xml"));

			Assert.False(allHelp.IsEmpty);
			Assert.Equal(new[] { "ru-RU", "en-US" }, allHelp.AllCultures);
			// An explicit stack walks every page at any depth without recursion. Each page needs
			// an .htm file and a title that is not blank.
			Stack<HelpPage> pages = new Stack<HelpPage>();
			foreach (HelpPage issuePage in allHelp.Children)
			{
				Assert.True(Directory.Exists(Path.Combine(helpDir, issuePage.PathCultureIssueFolder)), issuePage.StringOfParams);
				Assert.NotEmpty(issuePage.Children);
				pages.Push(issuePage);
			}
			while (pages.Count > 0)
			{
				HelpPage page = pages.Pop();
				Assert.True(File.Exists(Path.Combine(helpDir, page.PathCultureIssueFileNameHtm)), page.StringOfParams);
				Assert.False(String.IsNullOrWhiteSpace(page.Title), page.StringOfParams);
				page.Children.ForEach(pages.Push);
			}
		}

		[Fact]
		public void SaveToXmlSaysWhetherTheHelpTreeWasWritten()
		{
			// A fresh GUID name keeps runs from colliding. The finally block removes the file even
			// when an assertion fails.
			String xmlFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
			try
			{
				Assert.True(AllHelp().SaveToXml(xmlFilePath));
				Assert.Equal(new[] { "ru-RU", "en-US" }, HelpPage.LoadFromXml(xmlFilePath).AllCultures);
			}
			finally
			{
				File.Delete(xmlFilePath);
			}
			// The GUID directory does not exist, so the write cannot succeed, and SaveToXml must
			// report false.
			Assert.False(AllHelp().SaveToXml(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Pages.xml")));
		}

		/// <summary>
		/// Parts fill from the right, and any missing leading parts become empty. The last case
		/// shows spaces and extra slashes trimmed and the .HTM extension dropped.
		/// </summary>
		[Theory]
		[InlineData("ru-RU/1.0/index", "ru-RU", "1.0", "index")]
		[InlineData("1.0/index", "", "1.0", "index")]
		[InlineData("index", "", "", "index")]
		[InlineData("// ru-RU //1.0/ index.HTM//", "ru-RU", "1.0", "index")]
		public void ParamStringSplitsIntoCultureIssueAndName(String paramString, String culture, String issue, String name)
		{
			HelpPage page = new HelpPage(paramString);

			Assert.Equal(new[] { culture, issue, name }, new[] { page.Culture, page.Issue, page.Name });
		}

		[Fact]
		public void PageIsFoundByCultureIssueAndNameAtAnyDepthElseEmpty()
		{
			HelpPage allHelp = AllHelp();

			Assert.Equal("Вложенная страница", allHelp.GetPageByParams("ru-RU", "1.0", "deep").Title);
			Assert.Equal("Справка 2.0", allHelp.GetPageByParams(new HelpPage("ru-RU/2.0/index")).Title);
			Assert.Equal("Contents and Search", allHelp.GetPageByParamString("en-US/1.0/contents").Title);
			// The page "deep" exists only under ru-RU, so the lookup returns an empty page, not
			// null.
			Assert.True(allHelp.GetPageByParams("en-US", "1.0", "deep").IsEmpty);
			Assert.True(allHelp.GetPageByParams(new HelpPage("1.0/index")).IsEmpty);
			// By the parsing rule this string gives culture "", issue "en-US" and name "contents",
			// which matches nothing.
			Assert.True(allHelp.GetPageByParamString("en-US/contents").IsEmpty);
		}

		[Fact]
		public void CulturesAndIssuesOfACultureComeFromTopLevelPages()
		{
			HelpPage allHelp = AllHelp();

			Assert.Equal(new[] { "ru-RU", "en-US" }, allHelp.AllCultures);
			// Issues come in the order of the top-level pages, and an unknown culture gives an
			// empty list.
			Assert.Equal(new[] { "1.0", "2.0" }, allHelp.GetIssuesForCultureFromChildren("ru-RU"));
			Assert.Empty(allHelp.GetIssuesForCultureFromChildren("de-DE"));
		}

		[Fact]
		public void PagesForCultureAndIssueAreOnlyThoseOfBoth()
		{
			HelpPage allHelp = AllHelp();

			// Only top-level pages are returned, so the nested "contents" page under en-US 1.0 is
			// left out.
			Assert.Equal(new[] { "en-US/1.0/index" }, allHelp.GetPagesForCultureIssueFromChildren("en-US", "1.0").Select(p => p.StringOfParams));
			Assert.Equal(new[] { "ru-RU/2.0/index" }, allHelp.GetPagesForCultureIssueFromChildren("ru-RU", "2.0").Select(p => p.StringOfParams));
		}

		[Fact]
		public void SearchMatchesTitlesIgnoringCaseAndSurplusSpacesAtAnyDepth()
		{
			HelpPage allHelp = AllHelp();

			// The query is trimmed, inner runs of spaces are collapsed and case is ignored, so it
			// matches part of "Contents and Search". A query of only spaces finds nothing.
			Assert.Equal(new[] { "Contents and Search" }, allHelp.SearchPagesByTitles("  CONTENTS   AND ").Select(p => p.Title));
			Assert.Equal(new[] { "Вложенная страница" }, allHelp.SearchPagesByTitles("СТРАНИЦА").Select(p => p.Title));
			Assert.Empty(allHelp.SearchPagesByTitles("   "));
		}

		[Fact]
		public void HierarchyStackRunsFromTopLevelPageDownToNestedPage()
		{
			HelpPage deep = AllHelp().GetPageByParams("ru-RU", "1.0", "deep");

			// The order runs top-down and ends with the page itself.
			Assert.Equal(new[] { "index", "contents", "deep" }, deep.GetHierachyStack().Select(p => p.Name));
		}
	}
}

/*
 * Unit tests for several small components, each on a fresh engine state and data folder from
 * EngineTest: a resource adapter that loads relative to a root folder, Context values read from
 * JSON, the attribute-driven Validator, and unique ids fetched over HTTP. The tests share no state
 * of their own. F1 starts and stops a local server around its calls and keeps the server's id file
 * inside the test's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using FuzzNetStaticDataEditor;
using BrivaRo.TalnoDex;
using ResourceMan;
using UnityEngine;
using Xunit;
using ZenveVio.Validation;

namespace Tests
{
	public class SmallPartsTests : EngineTest
	{
		[Fact]
		public void T1_CustomRootLoadsUnderItsRoot()
		{
			TextAsset lText = new TextAsset("hi");
			Resources.Add("Sprites/Hero", lText);
			// The root is passed without a trailing slash, and the adapter is expected to expose
			// it with one, so "Hero" resolves to the "Sprites/Hero" entry added above.
			ResourceAdapterCustomRoot lAdapter = new ResourceAdapterCustomRoot("Sprites");
			Assert.Equal("Sprites/", lAdapter.CustomRoot);
			Assert.Same(lText, lAdapter.Load("Hero", typeof(TextAsset)));
			// Asking for a type the stored asset is not yields null rather than the text asset.
			Assert.Null(lAdapter.Load("Hero", typeof(Mesh)));
			// With an empty root the path is used as given, and asking for UnityEngine.Object
			// accepts the text asset.
			Assert.Same(lText, new ResourceAdapterCustomRoot("").Load("Sprites/Hero", typeof(UnityEngine.Object)));

			// The asynchronous request is not complete until a frame is played: before it, IsDone
			// is false and Progress is 0; after one frame, Progress is 1 and Asset holds the
			// loaded text.
			IResourceAdapterRequest lRequest = lAdapter.LoadAsync("Hero", typeof(TextAsset));
			lRequest.Priority = 3;
			Assert.False(lRequest.IsDone());
			Assert.Equal(0f, lRequest.Progress());
			StandIn.PlayFrame();
			Assert.True(lRequest.IsDone());
			Assert.Equal(1f, lRequest.Progress());
			Assert.Same(lText, lRequest.Asset);

			// Assert.Throws matches only the exact type, so these roots must be refused with a
			// plain Exception, not a subclass.
			Assert.Throws<Exception>(() => new ResourceAdapterCustomRoot("a\\b"));
			Assert.Throws<Exception>(() => new ResourceAdapterCustomRoot("/a"));
		}

		[Fact]
		public void R1_LoadedContextsCompareByName()
		{
			// Contexts are built from JSON holding only the name field; two with the same name
			// must be equal, hash alike and be found in a HashSet, while another name or null must
			// not match.
			Context lA = JsonUtility.FromJson<Context>("{\"toString\":\"Menu\"}");
			Context lB = JsonUtility.FromJson<Context>("{\"toString\":\"Menu\"}");
			Context lC = JsonUtility.FromJson<Context>("{\"toString\":\"Game\"}");
			Assert.Equal(lA, lB);
			Assert.Equal(lA.GetHashCode(), lB.GetHashCode());
			Assert.NotEqual(lA, lC);
			Assert.False(lA.Equals(null));
			Assert.Equal("Menu", lA.ToString());
			Assert.Contains(lB, new HashSet<Context> { lA });
		}

		private class Item
		{
			[StringMatch("^[a-z]+$")]
			public string m_Id = "sword";
		}

		/// <summary>
		/// Each attributed field breaks at least one rule, so each kind of message appears in the
		/// log; m_Checked records that Validator called the IValidatable hook.
		/// </summary>
		private class Hero : IValidatable
		{
			[NotNull(Elements = true), MinSize(2), MaxSize(3)]
			public string[] m_Tags = { "a", null };
			[GteInt(1)]
			public int[] m_MaxHp = { 5, 0, 7 };
			[GtFloat(0f), LteFloat(1f)]
			public float m_Speed = 0f;
			[GteFloat(2f)]
			public object m_Wrong = 3;
			[StringLength(3), StringMinLength(2)]
			public string m_Code = "x";
			[NotNull, Validate]
			public List<Item> m_Items = new List<Item> { new Item(), new Item { m_Id = "Bad1" } };
			public bool m_Checked;

			public void Validate(ValidationResultBuilder lResult)
			{
				m_Checked = true;
				lResult.LogError("custom");
			}

			public override string ToString()
			{
				return "Hero";
			}
		}

		[Fact]
		public void V1_ValidatorLogsEachBrokenRuleUnderItsPath()
		{
			Hero lHero = new Hero();
			ValidationResult lResult = Validator.Validate(lHero);
			Assert.False(lResult.Valid);
			// Line endings are normalised and the trailing newline dropped, so the log splits into
			// one entry per broken rule.
			string[] lLines = lResult.Log.Replace("\r", "").TrimEnd('\n').Split('\n');
			// The expected messages follow field declaration order with the custom error last;
			// names lose their m_ prefix and are split into words, element indices are appended,
			// and a nested Item adds its own full type name after the parent path.
			Assert.Equal(new[]
			{
				"Hero.Tags[1]: IEnumerable contained null element.",
				"Hero.Max Hp[1]: Value must be greater than or equal to 1, is 0",
				"Hero.Speed: Value must be greater than 0, is 0",
				"Hero.Wrong: Value cannot be casted into a float",
				"Hero.Code: Requires 3 characters, has 1",
				"Hero.Code: Requires minimum of 2 characters, has 1",
				"Hero.Items[1] / Tests.SmallPartsTests+Item.Id: string 'Bad1' does not match expression '^[a-z]+$'.",
				"Hero: custom"
			}, lLines);
			Assert.True(lHero.m_Checked);

			// Four tags exceed MaxSize(3); a lone default Item matches its pattern and so
			// validates with an empty log.
			lHero.m_Tags = new[] { "a", "b", "c", "d" };
			Assert.Contains("Hero.Tags: Requires maximum of 3 elements, has 4", Validator.Validate(lHero).Log);
			Assert.True(Validator.Validate(new Item()).Valid);
			Assert.Equal("", Validator.Validate(new Item()).Log);
		}

		[Fact]
		public void F1_UniqueIdsComeFromTheServerAndAreNeverHandedOutTwice()
		{
			// Before the server starts, fetching an id must throw WebException or a subclass.
			Assert.ThrowsAny<WebException>(() => FuzzNetUniqueIdProvider.GetUniqueId());
			string lIdFile = Path.Combine(m_Folder, "ids.txt");
			// The test expects the counter to survive a restart on the same file: ids n and n+1
			// before the restart, n+2 after.
			HttpListener lServer = FuzzNetServer.Program.Start(lIdFile);
			int lFirst = FuzzNetUniqueIdProvider.GetUniqueId();
			int lSecond = FuzzNetUniqueIdProvider.GetUniqueId();
			lServer.Stop();
			Assert.Equal(lFirst + 1, lSecond);
			lServer = FuzzNetServer.Program.Start(lIdFile);
			try
			{
				Assert.Equal(lSecond + 1, FuzzNetUniqueIdProvider.GetUniqueId());
				// A request for the drop action is expected to be answered with an error, which
				// surfaces as WebException.
				Assert.Throws<WebException>(() => WebRequest.Create("http://localhost:5000/web/StaticDataAPI?action=drop").GetResponse());
			}
			finally
			{
				// Stopping in finally keeps the listener from outliving a failed assertion.
				lServer.Stop();
			}
		}
	}
}

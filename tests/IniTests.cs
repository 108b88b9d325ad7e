/*
 * Tests IniFile by turning text into an IniFile and back. Load writes the text to a fresh temp
 * file and reads it with no key filter. Text writes the IniFile to another temp file through
 * SetSaveName and Write, then reads the result back as UTF-16. Most tests edit a loaded file,
 * write it, read it again and compare the values and the exact text, which covers key prefixes,
 * ClearArray lists, indexes, number ranges, :META: tags and comments, merging, copying with a
 * renamed key and key filters.
 */
using System.IO;
using System.Text;
using BmLauncher;
using Xunit;

namespace BmLauncher.Tests
{
    public class IniTests
    {
        /// <summary>
        /// Asserts that Read returns true, so a file that fails to read stops the test here and not
        /// at a later value check.
        /// </summary>
        static IniFile Load(string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            IniFile ini = new IniFile();
            Assert.True(ini.Read(file, null));
            return ini;
        }

        /// <summary>
        /// Write has no path of its own, so the save name must be set first; writeMeta decides
        /// whether the :META: tags reach the file.
        /// </summary>
        static string Text(IniFile ini, bool writeMeta)
        {
            string file = Path.GetTempFileName();
            ini.SetSaveName(file);
            ini.Write(writeMeta);
            return File.ReadAllText(file, Encoding.Unicode);
        }

        [Fact]
        public void ChangedFileWrittenAndReadBackKeepsSectionsKeysValuesTagsAndComments()
        {
            // [A] holds Key twice: "one" with the tag "tag,1" and the comment "first", then "two".
            IniFile ini = Load("[A]\nKey=one:META:tag,1;first\nKey=two\n[B]\n+List=x\nName=b\n");
            IniFile other = Load("[C]\nC1=c\n[B]\nName=other\nMore=m\n[M]\nOld=o\nKept=k\n");
            // Index 1 is the second Key, so "two" becomes "three" and the list reads one, three.
            ini.SetValue("[A]", "Key", "three", 1);
            ini.AddValue("[A]", ".Add", "a");
            ini.CopySectionFrom(other, "[C]");
            ini.CopySectionFrom(other, "[C]", "[D]");
            // With false, the Name=b already in [B] stays and only the missing More is added.
            ini.MergeSectionFrom(other, "[B]", "[B]", false);
            ini.MergeSectionFrom(other, "[C]", "[E]", false);
            ini.CopySectionFromRename(other, "[M]", "Old", "New");

            // Reading the written text and writing it again must give the same text, so the format
            // stays stable over repeated saves.
            string written = Text(ini, true);
            IniFile back = Load(written);
            Assert.Equal(written, Text(back, true));
            Assert.Contains("Key=one:META:tag,1;first", written);
            Assert.Equal(new[] { "one", "three" }, back.GetValueStringArray("[A]", "Key"));
            Assert.Equal("a", back.GetValueString("[A]", "Add", null));
            Assert.Contains(".Add=a", written);
            Assert.Contains("+List=x", written);
            Assert.Equal("b", back.GetValueString("[B]", "Name", null));
            Assert.Equal("m", back.GetValueString("[B]", "More", null));
            Assert.Equal("c", back.GetValueString("[D]", "C1", null));
            Assert.Equal("c", back.GetValueString("[E]", "C1", null));
            Assert.Equal("o", back.GetValueString("[M]", "New", null));
            Assert.False(back.HasValue("[M]", "Old"));

            // Without meta the tag is dropped but the comment is kept, so the line reads
            // "Key=one;first".
            string plain = Text(ini, false);
            Assert.Contains("Key=one;first", plain);
            Assert.DoesNotContain(":META:", plain);
        }

        [Fact]
        public void PrefixedKeysReachOneListAndKeepTheFirstPrefix()
        {
            IniFile ini = new IniFile();
            // All three keys name the same list, whatever their prefix, and all three are written
            // with the first one's ".".
            ini.AddValue("[S]", new IniKey(".Bindings"), new IniValue("1"));
            ini.AddValue("[S]", "Bindings", "2");
            ini.AddValue("[S]", "+Bindings", "3");
            Assert.Equal(new[] { "1", "2", "3" }, ini.GetValueStringArray("[S]", "Bindings"));
            // The lookup ignores the "-" prefix, so the count is still 3.
            Assert.Equal(3, ini.GetValueCount("[S]", "-Bindings"));
            Assert.Contains(".Bindings=1\n.Bindings=2\n.Bindings=3", Text(ini, true));
        }

        [Fact]
        public void RemovePreviousKeysWritesClearArrayAndReadsBackTheSameList()
        {
            IniFile ini = Load("[G]\nMap=a\nMap=b\n");
            // The written file then opens with "!Map=ClearArray", and a reader drops every Map
            // value read before that line.
            ini.GetKey("[G]", "Map").RemovePreviousKeys = true;
            string written = Text(ini, false);
            Assert.Contains("!Map=ClearArray\nMap=a\nMap=b", written);

            // Here "old" comes before the ClearArray line, so it is dropped and only a, b remain.
            IniFile back = Load("[G]\nMap=old\n" + written);
            Assert.Equal(new[] { "a", "b" }, back.GetValueStringArray("[G]", "Map"));
            Assert.Equal(written, Text(back, false));
        }

        [Fact]
        public void NegativeIndexesTakeTheLastValueAndOutOfRangeIndexesNothing()
        {
            IniFile ini = Load("[S]\nK=1\nK=2\n");
            // An index of -1 takes the last value. Index 2 is past the two values, so GetValue
            // returns null and SetValue refuses with false.
            Assert.Equal("2", ini.GetValueString("[S]", "K", null, -1));
            Assert.Null(ini.GetValue("[S]", "K", 2));
            Assert.False(ini.SetValue("[S]", "K", "x", 2));
            Assert.True(ini.SetValue("[S]", "K", "3", -1));
            Assert.Equal(new[] { "1", "3" }, ini.GetValueStringArray("[S]", "K"));
            // For a key that does not exist yet, SetValue at index 5 returns false but still adds
            // one value.
            Assert.True(ini.SetValue("[S]", "New", "n", 5) == false && ini.GetValueCount("[S]", "New") == 1);
        }

        [Fact]
        public void NumbersOutOfRangeGiveTheDefault()
        {
            // 99999999999 is beyond the int range and 1e50 beyond the float range, so each lookup
            // gives back the default.
            IniFile ini = Load("[S]\nI=99999999999\nF=1e50\n");
            Assert.Equal(7, ini.GetValueInt("[S]", "I", 7));
            Assert.Equal(0.5f, ini.GetValueFloat("[S]", "F", 0.5f));
        }

        [Theory]
        [InlineData("K = v :META: t ;c", "v", "K=v:META:t;c")]
        [InlineData("K=;x", ";x", "K=;x")]
        [InlineData("K=a:META:b:META:c", "a:META:b", "K=a:META:b:META:c")]
        [InlineData("K=v;c:META:t", "v", "K=v;c:META:t")]
        public void ParseKeyValueSplitsTagAndComment(string line, string value, string written)
        {
            // The spaces around "=" and ":META:" are trimmed. A value that starts with ";" stays
            // the value. With two ":META:" only the last one splits off the tag. A ";" before
            // ":META:" ends the value at "v".
            IniFile ini = Load("[S]\n" + line + "\nno equals sign\n");
            Assert.Equal(value, ini.GetValueString("[S]", "K", null));
            Assert.Equal("[S]\n" + written + "\n\n", Text(ini, true));
        }

        [Fact]
        public void MergeWithKeepsOrReplacesTheValuesOfSharedKeys()
        {
            // keep merges with false and keeps "mine"; replace merges with true and takes
            // "theirs". Both gain Only.
            IniFile other = Load("[S]\nShared=theirs\nOnly=o\n");
            IniFile keep = Load("[S]\nShared=mine\n");
            keep.MergeSectionFrom(other, "[S]", "[S]", false);
            IniFile replace = Load("[S]\nShared=mine\n");
            replace.MergeSectionFrom(other, "[S]", "[S]", true);

            Assert.Equal("mine", keep.GetValueString("[S]", "Shared", null));
            Assert.Equal("theirs", replace.GetValueString("[S]", "Shared", null));
            Assert.Equal("o", keep.GetValueString("[S]", "Only", null));
            // Changing other after the merge leaves keep unchanged, so the merged values are not
            // shared with the source.
            other.SetValue("[S]", "Only", "changed");
            Assert.Equal("o", keep.GetValueString("[S]", "Only", null));
        }

        [Fact]
        public void CopySectionFromRenameReplacesTheNewKeyAndKeepsTheRest()
        {
            // Defaults hold two Map values; the game has its own Map and an older Map2.
            IniFile defaults = Load("[G]\nVersion=1\nMap=d1\nMap=d2\n");
            IniFile game = Load("[G]\nVersion=2\nMap=m\nMap2=old\n");
            // Map2 gets the defaults' whole Map list (d1, d2) in place of "old". The game's own
            // Map and Version stay as they are, and the defaults do not change.
            game.CopySectionFromRename(defaults, "[G]", "Map", "Map2");

            Assert.Equal(new[] { "d1", "d2" }, game.GetValueStringArray("[G]", "Map2"));
            Assert.Equal("m", game.GetValueString("[G]", "Map", null));
            Assert.Equal("2", game.GetValueString("[G]", "Version", null));
            Assert.Equal(new[] { "d1", "d2" }, defaults.GetValueStringArray("[G]", "Map"));
            Assert.False(defaults.HasValue("[G]", "Map2"));

            // Defaults lacking the section leave the game's as it is.
            game.CopySectionFromRename(new IniFile(), "[G]", "Map", "Map2");
            // Without [None] in the defaults, nothing is copied and the game gains no [None]
            // section.
            game.CopySectionFromRename(defaults, "[None]", "Map", "Map2");
            Assert.Equal(new[] { "d1", "d2" }, game.GetValueStringArray("[G]", "Map2"));
            Assert.False(game.HasSection("[None]"));
        }

        [Fact]
        public void KeyFilterKeepsTheNamedSectionsAndKeys()
        {
            string file = Path.GetTempFileName();
            // K before any header and K under the dropped [B] are dropped with it.
            File.WriteAllText(file, "K=0\n[A]\nK=1\nL=2\n[B]\nN=3\nK=5\n[C]\n.M=4\n");
            IniFile ini = new IniFile();
            // The filters name two sections and two keys. Only K survives in [A], while [B] and
            // everything before the first header are dropped. In [C], ".M" is kept and read as M.
            ini.Read(file, new[] { new IniKeyFilter("[A]"), new IniKeyFilter("K"), new IniKeyFilter("[C]"), new IniKeyFilter("M") });

            Assert.Equal(new[] { "1" }, ini.GetValueStringArray("[A]", "K"));
            Assert.False(ini.HasValue("[A]", "L") || ini.HasValue("[A]", "N"));
            Assert.False(ini.HasSection("[B]"));
            Assert.Equal("4", ini.GetValueString("[C]", "M", null));
        }
    }
}

/*
 * Tests key bindings through the whole start path. Each test calls Program.Start on a folder from
 * TestEnv.NewFolder and reads or changes the static Settings.Bindings. Many tests then click the
 * form's Save and start again from the same folder, to see that the saved files load back to the
 * same bindings. Because Settings is static, every Start rebuilds it from the folder's files. Keys
 * and Icon turn the bindings and the saved game file into strings for the assertions to compare.
 */
using System;
using System.IO;
using System.Linq;
using BmLauncher;
using BmLauncherUtils;
using Xunit;

namespace BmLauncher.Tests
{
    public class BindingTests : IDisposable
    {
        /// <summary>
        /// Modifier flags for SetVKeyCode; the first entry is Shift, as "Shift + One" in the first
        /// test shows.
        /// </summary>
        static readonly bool[] none = new bool[3];
        static readonly bool[] shift = { true, false, false };

        /// <summary>
        /// Matches both the command and the slot; List.Find gives null when nothing matches.
        /// </summary>
        static Binding Find(string command, bool secondary = false)
        {
            return Settings.Bindings.GetItems().Find(b => b.GetCommand() == command && b.IsSecondary == secondary);
        }

        static string[] Keys()
        {
            // One string per binding in list order, such as "MoveForward=Shift + One" plus any
            // metadata, so two lists are equal only when order, keys and modifiers all match.
            return Settings.Bindings.GetItems().ConvertAll(b => b.GetCommand() + "=" + Binding.BuildModifierString(b.GetModifiers())
                + UnKeys.MapVKeyToUnKey(b.GetVKeyCode()) + b.GetMetaData()).ToArray();
        }

        FormControls form;

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>
        /// Disposes the form of any earlier Start, so a test can start twice. Returns the folder so
        /// that a test can start and keep the folder in one line.
        /// </summary>
        string Start(string folder)
        {
            if (form != null)
            {
                form.Dispose();
            }
            form = Program.Start(folder);
            return folder;
        }

        static IniFile Input()
        {
            IniFile input = new IniFile();
            // Writes the bindings into an empty IniFile in memory, so the [Engine.PlayerInput]
            // Bindings lines can be read without saving.
            Settings.BindingsToINI(input);
            return input;
        }

        /// <summary>The controls screen's save; gives the user game file that it wrote.</summary>
        IniFile Save(string folder)
        {
            TestEnv.Click(form.Controls.OfType<ERG_BitmapButton>().First(button => button.ButtonText == "Save"));
            IniFile written = new IniFile();
            written.Read(Path.Combine(folder, "Config", "UserGame.ini"), null);
            return written;
        }

        static string Icon(IniFile game, string map, string icon)
        {
            // The icon's position in Launcher.ini's Enum_CI list picks the element of the map
            // array; quotes are dropped. For example, CI_Movement gives LShift+1*S*A*D after the
            // first test's change.
            int index = Settings.GetIni().GetValueIndex("[Launcher.Enums]", "Enum_CI", icon);
            return game.GetValueString("[BmGame.RPlayerController]", map, null, index).Trim('"');
        }

        [Fact]
        public void ChangedBindingsSaveAndLoadBack()
        {
            string folder = Start(TestEnv.NewFolder());
            // The list is taken before saving, so the restart must give it back exactly.
            Find("MoveForward").SetVKeyCode(UnKeys.MapUnKeyToVKey("One"), shift);
            Find("QuickGadget 2", true).SetVKeyCode(UnKeys.MapUnKeyToVKey("Eight"), none);
            string[] before = Keys();
            IniFile game = Save(folder);

            Start(folder);
            Assert.Equal(before, Keys());
            Assert.Contains("MoveForward=Shift + One", Keys()[0]);
            // Within one icon, keys are joined by '*', and a modifier is joined to its key by '+'.
            // A slot with no key shows Unassigned.
            Assert.Equal("LShift+1*S*A*D", Icon(game, "CI_KeyboardMap", "CI_Movement"));
            Assert.Equal("Up*Down*Left*Right", Icon(game, "CI_KeyboardMap2", "CI_Movement"));
            Assert.Equal("Space", Icon(game, "CI_KeyboardMap", "CI_A"));
            Assert.Equal("Unassigned", Icon(game, "CI_KeyboardMap2", "CI_A"));
            string text = File.ReadAllText(Path.Combine(folder, "Config", "UserGame.ini"));
            // This is checked in the file's raw text: both map arrays get a ClearArray line.
            Assert.Contains("!CI_KeyboardMap=ClearArray", text);
            Assert.Contains("!CI_KeyboardMap2=ClearArray", text);
        }

        [Fact]
        public void GroupOwnerSpansItsMembersAndNamesThem()
        {
            Start(TestEnv.NewFolder());
            // QuickFire owns a group of 3, and in both slots its long name joins the members'
            // names with '/'. A member has its own index and name; an ungrouped binding has index
            // -1.
            Binding owner = Find("QuickFire"), member = Find("QuickGadget 1");
            Assert.True(owner.IsGroupOwner() && !owner.IsGroupChild());
            Assert.Equal(3, owner.GetGroupSize());
            Assert.Equal("Quick Gadget 1/Quick Gadget 2", owner.LongDisplayName);
            Assert.Equal("Quick Gadget 1/Quick Gadget 2", Find("QuickFire", true).LongDisplayName);
            Assert.True(member.IsGroupChild() && member.GetGroupIndex() == 0);
            Assert.Equal("Quick Gadget 1", member.LongDisplayName);
            Assert.Equal(-1, Find("Run").GetGroupIndex());
            Assert.Equal("Run", Find("Run").LongDisplayName);
        }

        [Fact]
        public void AzertyLayoutSwapsTheDefaultsOnly()
        {
            // With this layout id, the fresh defaults put MoveForward, StrafeLeft and QuickFire on
            // Z, Q and A (0x5A, 0x51, 0x41), while MoveBackward stays on S (0x53).
            Environment.SetEnvironmentVariable("STUB_KEYBOARD_LAYOUT", "0000040c");
            try
            {
                string folder = Start(TestEnv.NewFolder());
                Assert.Equal(new[] { 0x5A, 0x51, 0x41 }, new[] { Find("MoveForward").GetVKeyCode(), Find("StrafeLeft").GetVKeyCode(), Find("QuickFire").GetVKeyCode() });
                Assert.Equal(0x53, Find("MoveBackward").GetVKeyCode());
                Save(folder);
                // The restart reads the saved user file, and Z and A load back as they are.
                Start(folder);
                Assert.Equal(0x5A, Find("MoveForward").GetVKeyCode());
                Assert.Equal(0x41, Find("QuickFire").GetVKeyCode());
            }
            finally
            {
                // The variable is process-wide, so it is cleared even on failure to keep it from
                // changing later tests' defaults.
                Environment.SetEnvironmentVariable("STUB_KEYBOARD_LAYOUT", null);
            }
        }

        [Fact]
        public void CrouchLockIsInsertedAfterEachGrappleOfAnOldUserFile()
        {
            string folder = TestEnv.NewFolder();
            string[] lines = File.ReadAllLines(Path.Combine(folder, "Config", "DefaultInput.ini"));
            // Builds an old user file: the defaults minus every line naming CI_ToggleCrouch.
            File.WriteAllLines(Path.Combine(folder, "Config", "UserInput.ini"),
                Array.FindAll(lines, line => !line.Contains("CI_ToggleCrouch")));
            Start(folder);

            // Start puts ToggleCrouch back: there are 34 bindings, and in each slot ToggleCrouch
            // follows Grapple. The primary ToggleCrouch gets C (0x43) and the secondary gets no
            // key.
            Assert.Equal(34, Settings.Bindings.GetItems().Count);
            foreach (bool secondary in new[] { false, true })
            {
                int grapple = Settings.Bindings.GetItems().IndexOf(Find("Grapple", secondary));
                Assert.Same(Find("ToggleCrouch", secondary), Settings.Bindings.GetItems()[grapple + 1]);
            }
            Assert.Equal(0x43, Find("ToggleCrouch").GetVKeyCode());
            Assert.Equal(0, Find("ToggleCrouch", true).GetVKeyCode());
        }

        [Fact]
        public void BindingOnAKeyThatAnotherUsesWithModifiersIgnoresThem()
        {
            Start(TestEnv.NewFolder());
            string[] values = Input().GetValueStringArray("[Engine.PlayerInput]", "Bindings");
            // F serves Interact alone and SpecialTakedown with Shift, so the plain binding ignores
            // Shift only. R for Counter is shared with nothing, so it keeps bIgnoreShift=false.
            Assert.Contains(values, v => v.StartsWith("(Name=\"F\",Command=\"Interact\",Shift=false") && v.Contains("bIgnoreShift=true,bIgnoreCtrl=false"));
            Assert.Contains(values, v => v.StartsWith("(Name=\"F\",Command=\"SpecialTakedown\",Shift=true") && v.Contains("bIgnoreShift=false"));
            Assert.Contains(values, v => v.StartsWith("(Name=\"R\",Command=\"Counter\"") && v.Contains("bIgnoreShift=false"));
        }

        [Fact]
        public void SkipCutsceneGoesOnTheLeftMouseButtonOrLastAndLoadsBackAsTheSameBindings()
        {
            string folder = Start(TestEnv.NewFolder());
            string[] values = Input().GetValueStringArray("[Engine.PlayerInput]", "Bindings");
            // SkipCutscene rides on Strike's left-button line as "Strike | SkipCutscene" rather
            // than getting a line of its own. Loading back splits it again, leaving Strike's
            // command as Strike and 34 bindings.
            Assert.Contains(values, v => v.StartsWith("(Name=\"LeftMouseButton\",Command=\"Strike | SkipCutscene\""));
            Assert.DoesNotContain("Command=\"SkipCutscene\"", values[values.Length - 1]);
            Save(folder);
            Start(folder);
            Assert.Equal("Strike", Find("Strike").GetCommand());
            Assert.Equal(34, Settings.Bindings.GetItems().Count);

            // Once Strike is off the left button, SkipCutscene's own LeftMouseButton line is
            // written last, and that file also loads back unchanged.
            Find("Strike").SetVKeyCode(UnKeys.MapUnKeyToVKey("K"), none);
            values = Input().GetValueStringArray("[Engine.PlayerInput]", "Bindings");
            Assert.StartsWith("(Name=\"LeftMouseButton\",Command=\"SkipCutscene\"", values[values.Length - 1]);
            string[] before = Keys();
            Save(folder);
            Start(folder);
            Assert.Equal(before, Keys());
        }

        [Fact]
        public void CombinedIconsJoinTheirPartsUnlessOneIsUnassigned()
        {
            string folder = Start(TestEnv.NewFolder());
            IniFile game = Save(folder);
            // Icons made of two bindings join their keys with '&'. CryptoTune joins four parts
            // with '*', and its mouse buttons are written with a leading '_'.
            Assert.Equal("LCtrl&F", Icon(game, "CI_KeyboardMap", "CI_CrouchInteract"));
            Assert.Equal("LCtrl&F", Icon(game, "CI_KeyboardMap", "CI_CrouchGrab"));
            Assert.Equal("MMB&RMB", Icon(game, "CI_KeyboardMap", "CI_DetonateCharge"));
            Assert.Equal("MMB&RMB", Icon(game, "CI_KeyboardMap", "CI_LTorRT"));
            Assert.Equal("A*D*_LMB*_RMB", Icon(game, "CI_KeyboardMap", "CI_CryptoTune"));
            Assert.Equal("Unassigned", Icon(game, "CI_KeyboardMap2", "CI_CrouchInteract"));
            Assert.Equal("Left*Right*_LMB*_RMB", Icon(game, "CI_KeyboardMap2", "CI_CryptoTune"));

            // Clearing one part of each combined icon makes the whole icon show Unassigned.
            Find("Crouch").SetVKeyCode(0, none);
            Find("AimGadget").SetVKeyCode(0, none);
            game = Save(folder);
            Assert.Equal("Unassigned", Icon(game, "CI_KeyboardMap", "CI_CrouchInteract"));
            Assert.Equal("Unassigned", Icon(game, "CI_KeyboardMap", "CI_CrouchGrab"));
            Assert.Equal("Unassigned", Icon(game, "CI_KeyboardMap", "CI_DetonateCharge"));
            Assert.Equal("Unassigned", Icon(game, "CI_KeyboardMap", "CI_LTorRT"));
        }
    }
}

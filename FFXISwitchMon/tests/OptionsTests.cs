/*
 * Checks that Options values written through one instance and saved under an HKCU key are read
 * back by a new instance on the same key. Missing or mistyped values fall back to defaults.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using Xunit;

namespace FFXISwitchMon.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void ValuesSurviveSaveAndANewOptionsOnTheSameKey()
        {
            // A GUID-named key keeps each run apart; the tree is deleted at the end.
            string key = @"SOFTWARE\FFOSwitchMonTests\" + System.Guid.NewGuid().ToString("N");
            Options first = new Options(key, new Dictionary<string, object> { { "gathermode", 2 } });
            first["buttonflipnext"] = 3;
            first["lastjoy"] = "abc";
            first["window"] = new byte[] { 1, 2, 3 };
            first["gone"] = 9;
            first.Save();
            // Remove after Save still takes "gone" out of the key, as Exists on the second
            // instance shows.
            first.Remove("gone");

            Options second = new Options(key);
            Assert.Equal(3, second.GetValue<int>("buttonflipnext", -1));
            // gathermode came only from the constructor's default dictionary, yet it reads back as
            // 2 over a fallback of 1, so the defaults were saved too.
            Assert.Equal(2, second.GetValue<int>("gathermode", 1));
            Assert.Equal("abc", second.GetValue<string>("lastjoy"));
            Assert.Equal(new byte[] { 1, 2, 3 }, second.GetValue<byte[]>("window"));
            Assert.Equal(5, second.GetValue<int>("buttonopenmenu", 5));
            Assert.False(second.Exists("gone"));
            Assert.Equal(7, second.GetValue<int>("lastjoy", 7));          // a value of another type gives the default
            Assert.Equal(0, second.GetValue<int>("lastjoy"));
            Assert.Null(second.OpenSubKey("missing", true));               // no-create: a missing key is absent
            Registry.CurrentUser.DeleteSubKeyTree(key);
        }
    }
}

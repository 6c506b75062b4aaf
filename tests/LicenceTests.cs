/*
 * Tests that the licence check stands between the component and its optimisation window. Without a
 * key that KeyEncryption accepts, a double-click or OK opens only the licence window, and a key
 * that is not accepted is not stored.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Opossum2_0_Proto_A;
using Opossum2_0_Proto_A.Properties;
using Xunit;

namespace Opossum.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// Runs once with both settings empty and once with an email and a made-up Base64 key.
        /// </summary>
        [Theory]
        [InlineData("", "")]
        [InlineData("user@example.com", "c2lnbmF0dXJlIG1hZGUgdXAgZm9yIHRoaXMgdGVzdA==")]
        public void DoubleClickWithoutAValidKeyOpensTheLicenceWindow(string email, string key)
        {
            using (TestHost host = new TestHost())
            {
                // The settings are set before the double-click, which is when they are checked.
                Settings.Default.user_email = email;
                Settings.Default.user_key = key;
                host.Canvas.HandleMouseDoubleClick(TestHost.Mouse(TestHost.Centre(host.Component)));
                Assert.NotNull(host.Open<LicenseWindow>());
                Assert.Null(host.Open<OptimizationWindow>());
            }
        }

        [Fact]
        public void CheckKeyRefusesMadeUpEmptyAndMalformedKeys()
        {
            string madeUp = Convert.ToBase64String(Enumerable.Range(0, 256).Select(i => (byte)(i * 7)).ToArray());
            Assert.False(KeyEncryption.CheckKey("user@example.com", madeUp));
            // Empty input and input that is not Base64 give false rather than an exception.
            Assert.False(KeyEncryption.CheckKey("user@example.com", ""));
            Assert.False(KeyEncryption.CheckKey("user@example.com", "not a key!"));
        }

        [Fact]
        public void OkWithAnEmptyFieldLeavesTheWindowOpen()
        {
            using (TestHost host = new TestHost())
            {
                Settings.Default.user_email = "";
                Settings.Default.user_key = "";
                host.Component.ShowLicenseWindow();
                LicenseWindow window = host.Open<LicenseWindow>();
                // Only the email is filled in, so OK keeps the same window open and shows a
                // message.
                WindowTests.Find<TextBox>(window, "email").Text = "user@example.com";
                WindowTests.Find<Button>(window, "ok").PerformClick();
                Assert.Same(window, host.Open<LicenseWindow>());
                Assert.NotEmpty(WindowTests.Find<Label>(window, "message").Text);

                WindowTests.Find<TextBox>(window, "key").Text = "bWFkZSB1cA==";
                WindowTests.Find<Button>(window, "ok").PerformClick();
                Assert.Same(window, host.Open<LicenseWindow>());
                Assert.Null(host.Open<OptimizationWindow>());
                // The refused key is not saved, so the setting stays empty.
                Assert.Equal("", Settings.Default.user_key);
            }
        }
    }
}

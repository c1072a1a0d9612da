/*
 * Checks that AppConfig and SystemConfiguration write values to the program's .config file and
 * read them back. The file is shared by every test in the run, so tests that change stored values
 * restore them in finally blocks. PointAtThisMachine puts the database address back, because later
 * tests need the database at 127.0.0.1.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using LANDERA.Config;
using RfidElectronicBoxSystem;
using Xunit;

namespace RfidBaseLibrary.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void AppConfig_UpdateAddsThenReplacesTheKeyAndReadsItBackAtOnce()
        {
            // A fresh Guid in the key means the key cannot exist yet, so the first read is null
            // and the first update has to add the key, not replace it.
            string key = "TestKey" + Guid.NewGuid().ToString("N");
            Assert.Null(AppConfig.GetAppConfig(key));

            AppConfig.UpdateAppConfig(key, "first");
            // The new value is readable straight after the update, with no reload call in between.
            Assert.Equal("first", AppConfig.GetAppConfig(key));
            AppConfig.UpdateAppConfig(key, "second");
            Assert.Equal("second", AppConfig.GetAppConfig(key));
            Assert.True(AppConfig.IsExistConfigurationFile());
        }

        [Fact]
        public void SystemConfiguration_FirstRunWritesTheDefaultsAndReadsThemBack()
        {
            // Deleting the entry assembly's .config forces the first-run path that writes the
            // defaults.
            File.Delete(Assembly.GetEntryAssembly().Location + ".config");
            try
            {
                SystemConfiguration config = new SystemConfiguration();

                Assert.True(AppConfig.IsExistConfigurationFile());
                // Colours are stored as decimal R,G,B. The asserts compare ToArgb values because
                // Color equality would also compare colour names.
                Assert.Equal("173,255,47", AppConfig.GetAppConfig("ColorAccord"));
                Assert.Equal(Color.GreenYellow.ToArgb(), config.ColorAccord.ToArgb());
                Assert.Equal(Color.OrangeRed.ToArgb(), config.ColorNotScan.ToArgb());
                Assert.Equal(Color.Plum.ToArgb(), config.ColorNotExchg.ToArgb());
                Assert.Equal("COM1", config.PortDoor);
                Assert.Equal(20, config.BoxNum);
                Assert.Equal(500, config.ScanInterval);
                Assert.Equal(RfidDevice.MERCNRY, config.RfidDevice);
                Assert.Equal(1, config.LeftRight);
                // The stored password is not the plain value, yet the connection string built from
                // it below carries CHANGE_ME in quotes.
                Assert.NotEqual("CHANGE_ME", AppConfig.GetAppConfig("PassWord"));
                Assert.Equal("Data Source=192.168.0.1;Initial Catalog=db_rfid;Persist Security Info=true" +
                    ";User ID='sa';Password='CHANGE_ME'", config.DbConnectionString);
            }
            finally
            {
                TestSettings.PointAtThisMachine();
            }
        }

        [Fact]
        public void SetConfig_SavesAChangedConfigurationForTheNextRead()
        {
            SystemConfiguration before = new SystemConfiguration();
            // Copy starts from the values just read, so only the fields set below differ.
            StructConfigType changed = TestSettings.Copy(before, "127.0.0.1");
            changed.Database.password = "p@ss word";
            changed.ColorNotScan = Color.FromArgb(1, 2, 3);
            changed.PortDoor = "com3";
            changed.BoxNum = 12;
            changed.ReaderAddr = "127.0.0.2";
            changed.DefaultFolder = "/tmp/export";
            try
            {
                // SetConfig reports true. A new SystemConfiguration then rereads the file, which
                // shows the values were saved and are not just held in the first object.
                Assert.True(before.SetConfig(changed));
                SystemConfiguration after = new SystemConfiguration();

                Assert.Equal("p@ss word", after.DataBase.password);
                // A password containing a space and an @ sits inside single quotes in the
                // connection string.
                Assert.Contains(";Password='p@ss word'", after.DbConnectionString);
                Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), after.ColorNotScan.ToArgb());
                // The door port is saved upper-cased, so "com3" reads back as "COM3".
                Assert.Equal("COM3", after.PortDoor);
                Assert.Equal(12, after.BoxNum);
                Assert.Equal("127.0.0.2", after.ReaderAddr);
                Assert.Equal("/tmp/export", after.DefaultFolder);
            }
            finally
            {
                // Writes the earlier values back with the local database address; the result of
                // SetConfig is not checked here.
                before.SetConfig(TestSettings.Copy(before, "127.0.0.1"));
            }
        }

        [Fact]
        public void SystemConfiguration_ColourThatIsNotThreeNumbersThrows()
        {
            TestSettings.PointAtThisMachine();
            string saved = AppConfig.GetAppConfig("ColorAccord");
            // Two numbers where three are needed make the constructor throw exactly Exception.
            AppConfig.UpdateAppConfig("ColorAccord", "1,2");
            try
            {
                Assert.Throws<Exception>(() => new SystemConfiguration());
            }
            finally
            {
                AppConfig.UpdateAppConfig("ColorAccord", saved);
            }
        }

        [Fact]
        public void Encryption_RoundTripsAndNonBase64DecryptsToNull()
        {
            // The same plain text goes through the static Cryption methods and the instance
            // methods, and the two must agree.
            SystemConfiguration config = new SystemConfiguration();
            string plain = "密码 with spaces!";
            Assert.NotEqual(plain, Cryption.Encryption(plain));
            Assert.Equal(plain, Cryption.Decrypt(Cryption.Encryption(plain)));
            Assert.Equal(plain, config.Decrypt(config.Encryption(plain)));
            Assert.Equal(Cryption.Encryption(plain), config.Encryption(plain));
            // Input that is not Base64 gives null from Decrypt instead of an exception.
            Assert.Null(Cryption.Decrypt("not base64!"));
            Assert.Null(config.Decrypt("not base64!"));
        }
    }
}

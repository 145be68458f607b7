/*
 * Keeps the application's configuration in an SQLite file, Settings.db, next to the executable. It
 * offers lookups and updates over four tables: General key/value settings, Congregations,
 * Languages and Volume channels. A Settings object must be built first. Its constructor installs
 * the process-wide certificate callback and sets the static connection string that every query
 * uses. It then either writes the running file version into an existing database, or creates the
 * schema and seeds default rows, media folders and a startup shortcut. Data methods open their own
 * connection, run one query and close it, and the single-value lookups fall back to a fixed
 * default when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Data.SQLite;
using System.Net.Security;
using System.Net;

namespace MA.Misc
{
    public class Settings
    {

        #region Declarations

        #region Congregations

        /// <summary>
        /// One row of the Congregations table as GetCongregations fills it. Id is kept as text, and
        /// Language holds the language display name rather than the stored Languages Id.
        /// </summary>
        public class Congregation
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Language { get; set; }
            public string Password { get; set; }

        }
        
        #endregion

        #region Languages

        /// <summary>
        /// Ten named label colours offered for display. Code and TextCode are hex colour strings,
        /// and new Volume rows are seeded with the same Code as the "Gray" entry.
        /// </summary>
        public List<LabelColor> AllColors = new List<LabelColor>()
        {
            new LabelColor() { Name = "Black", Code = "#FF000000", TextCode = "#FFFFFFFF"},
            new LabelColor() { Name = "Gray", Code = "#FFB9B9B9", TextCode = "#00000000"},
            new LabelColor() { Name = "Red", Code = "#FFE2B3B3", TextCode = "#00000000"},
            new LabelColor() { Name = "Green", Code = "#FFC8E2B3", TextCode = "#00000000"},
            new LabelColor() { Name = "Orange", Code = "#FFE2D3B3", TextCode = "#00000000"},
            new LabelColor() { Name = "Green 2", Code = "#FFB3E2CB", TextCode = "#00000000"},
            new LabelColor() { Name = "Blue", Code = "#FFB3B5E2", TextCode = "#00000000"},
            new LabelColor() { Name = "Blue 2", Code = "#FFB3E0E2", TextCode = "#00000000"},
            new LabelColor() { Name = "Pink", Code = "#FFD7B3E2", TextCode = "#00000000"},
            new LabelColor() { Name = "Yellow", Code = "#FFE2E2B3", TextCode = "#00000000"},

        };

        public class LabelColor
        {
            public string Name { get; set; }
            public string Code { get; set; }
            public string TextCode { get; set; }

        }

        #endregion

        #region Multimedia

        public const string CSSWEBSITE = "https://pelmevo.example/ma";
        public const string CSSWEBSITEDOMAIN = "pelmevo.example";

        /// <summary>
        /// AppName also forms the startup shortcut's file name, so DeleteStartupShortcut only finds
        /// a shortcut made while it had the same value.
        /// </summary>
        public const string AppName = "Meeting Assistant";
        public const string AppNameShort = "MA";

        #endregion

        #endregion

        #region Values

        /// <summary>
        /// Set by the constructor and read by every static and instance query. No data method may
        /// run before a Settings object has been built at least once.
        /// </summary>
        public static string dbConnection;
        /// <summary>
        /// Short language code of the current congregation. It is read through the MainLanguage
        /// setting on an existing database, or set to "E" when the database is first created.
        /// </summary>
        public static string CurrentCongregationMEPSLanguage;

        #endregion

        #region Constructor

        public Settings()
        {

            // Replaces the callback for the whole process, not only for this object. From here on
            // a server certificate is accepted only when the policy check reports no errors.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

            // Built from the running assembly's directory, so the database follows the executable
            // rather than the working directory.
            dbConnection = String.Format("Data Source={0}\\Settings.db", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            // Opening a file that does not exist yet gives an empty database, and the next query
            // then finds no General table.
            Connection.Open();

            SQLiteCommand Command = Connection.CreateCommand();
            // sqlite_master lists the schema objects. Finding General is taken to mean the whole
            // schema exists, so the other three tables are not checked.
            Command.CommandText = "SELECT name FROM sqlite_master WHERE name='General'";

            // ExecuteScalar returns the first column of the first row, or null when the query
            // returns no rows.
            var result = Command.ExecuteScalar();
            if (result != null && result.ToString() == "General")
            {

                #region Updating

                string currentversion = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

                int appVersion = int.Parse(GetSetting("SoftwareVersion").Replace(".", ""));
                int exeVersion = int.Parse(currentversion.Replace(".", ""));

                if (exeVersion > appVersion)
                {
                }

                // The stored version is overwritten with the running file version on every start,
                // whatever the comparison found. The command carries no parameters yet, because
                // the table check added none, so @value is its only one.
                Command.CommandText = "UPDATE General SET Value=@value WHERE Key='SoftwareVersion'";
                Command.Parameters.AddWithValue("@value", currentversion);
                Command.ExecuteNonQuery();


                #endregion

                // MainLanguage is expected to hold a Languages Id. When the key is missing,
                // GetSetting returns "", no row matches and the lookup falls back to "E".
                CurrentCongregationMEPSLanguage = GetLanguageMEPSbyID(GetSetting("MainLanguage"));
            }
            else
            {
                // Creating settings table
                
                Command.CommandText = "CREATE TABLE General (Id INTEGER PRIMARY KEY AUTOINCREMENT, Key TEXT, Value TEXT, Comment TEXT)";
                Command.ExecuteNonQuery();

                // Every column except Id is TEXT, so numbers and flags are stored and read back as
                // strings such as '4' or 'False'.
                Command.CommandText = "CREATE TABLE Congregations (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Language TEXT, Password TEXT)";
                Command.ExecuteNonQuery();

                Command.CommandText = "CREATE TABLE Languages (Id INTEGER PRIMARY KEY AUTOINCREMENT, Meps TEXT, Culture TEXT, Name TEXT, English TEXT, Website TEXT)";
                Command.ExecuteNonQuery();
                
                Command.CommandText = "CREATE TABLE Volume (Id INTEGER PRIMARY KEY AUTOINCREMENT, Channel TEXT, Label TEXT, Color TEXT , Visible TEXT, StartMuted TEXT , IsMic TEXT, Max TEXT, Min TEXT, DefaultValue TEXT, Gap TEXT, FaderId TEXT, MuteId TEXT, MeterId TEXT)";
                Command.ExecuteNonQuery();

                // Only two languages are seeded. AUTOINCREMENT numbers a fresh table in insert
                // order, so English gets Id 1 and Portuguese Id 2, which matches the "1" fallback
                // of GetLanguageIDbyCulture.
                Command.CommandText = "INSERT INTO Languages (Meps, Culture, Name, English, Website) VALUES ('E', 'en-US', 'English', 'English', 'en')";
                Command.ExecuteNonQuery();
                Command.CommandText = "INSERT INTO Languages (Meps, Culture, Name, English, Website) VALUES ('T', 'pt-PT', 'Português', 'Portuguese', 'pt')";
                Command.ExecuteNonQuery();

                // Sixteen input channels, zero-padded to two digits: i = 3 gives Channel "in03"
                // and Label "Ch 3", and i = 12 gives "in12" and "Ch 12". These Channel strings are
                // the keys that GetChannelValue and UpdateChannelValue match.
                for (int i = 1; i < 17; i++)
                {
                    string Channel = "";
                    if (i < 10) 
                    {
                        Channel = "0" + i.ToString();
                    }
                    else
                    {
                        Channel = i.ToString();
                    }

                    // The values are concatenated into the SQL text, but they come only from the
                    // loop counter. Each input starts hidden and unmuted, not a microphone, with
                    // Max '4', Min '-6', DefaultValue '0', Gap '1.0' and empty fader, mute and
                    // meter ids.
                    Command.CommandText = "INSERT INTO Volume (Channel, Label, Color, Visible, StartMuted, IsMic, Max, Min, DefaultValue, Gap, FaderId, MuteId, MeterId) VALUES ('in"+Channel+"', 'Ch "+i.ToString()+"', '#FFB9B9B9', 'False', 'False', 'False', '4', '-6', '0', '1.0', '', '', '')";
                    Command.ExecuteNonQuery();

                }

                // Eight output channels follow, "out01" to "out08", labelled "Ch 1" to "Ch 8".
                for (int i = 1; i < 9; i++)
                {
                    string Channel = "";
                    if (i < 10)
                    {
                        Channel = "0" + i.ToString();
                    }
                    else
                    {
                        Channel = i.ToString();
                    }

                    // Outputs leave IsMic, the range, gap and id columns empty, so GetChannelValue
                    // returns "" for those on a fresh output row.
                    Command.CommandText = "INSERT INTO Volume (Channel, Label, Color, Visible, StartMuted, IsMic, Max, Min, DefaultValue, Gap, FaderId, MuteId, MeterId) VALUES ('out" + Channel + "', 'Ch " + i.ToString() + "', '#FFB9B9B9', 'False', 'False', '', '', '', '', '', '', '', '')";
                    Command.ExecuteNonQuery();

                }

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('SoftwareVersion', @value, 'Current version of the application')";
                // The running version is stored so that the next start takes the update path with
                // a value to parse.
                Command.Parameters.AddWithValue("@value", System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
                Command.ExecuteNonQuery();
                // Clearing is needed because every following parameterized insert adds its own
                // @value. Without it the command would carry the earlier parameter as well.
                Command.Parameters.Clear();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('MediaLocation', @value, 'Multimedia and recordings location on the computer')";
                // The default media location is the user's Personal (Documents) folder. The Media
                // and Recordings folders are created under it at the end of setup.
                Command.Parameters.AddWithValue("@value", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                Command.ExecuteNonQuery();
                Command.Parameters.Clear();

                // A fresh database has no MainLanguage setting, so English's code is assigned
                // directly instead of being looked up.
                CurrentCongregationMEPSLanguage = "E";

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('Startup', 'True', 'Start application with Windows')";
                Command.ExecuteNonQuery();
                // A failure to create the shortcut is caught and logged inside
                // CreateStartupShortcut, so setup continues and Startup stays 'True'.
                CreateStartupShortcut();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('IsTouchscreen', 'False', 'Enable on-screen keyboard and other features')";
                Command.ExecuteNonQuery();
                
                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('VolControl', 'False', 'Enable external volume control')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('VolProtocol', 'BehringerXR', 'Procotol for the external volume control')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('VolIP', '192.168.1.253', 'IP from the DSP controller')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('RecAudioPin', '0', 'Audio Crossbar pin')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('RecAudioDevice', '', 'Audio Crossbar pin')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('AudioSettingsBitrate', '', 'Audio settings bitrate kbps')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('AudioVideoDelay', '0.00', 'Delay between audio and video in ms')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('MonthsToDelete', '3', 'Months to delete old recordings')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('AutoDeleteRecordings', 'False', 'Delete recordings automatically after x months')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('SettingsPassword', '', 'Password to protect the settings menu')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('RemoteControlPassword', '', 'Password to protect the remote control access')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('MonitorVideoName', '', 'Name of the Video output monitor')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('MonitorYearTextName', '', 'Name of the Year Text output monitor')";
                Command.ExecuteNonQuery();
                
                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('MonitorTimerName', '', 'Name of the Timer output monitor')";
                Command.ExecuteNonQuery();
                
                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('MonitorVideoAuto', 'False', 'Automatically open the Video output monitor')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('MonitorYearTextAuto', 'False', 'Automatically open the Year Text output monitor')";
                Command.ExecuteNonQuery();
                
                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('MonitorTimerAuto', 'False', 'Automatically open the Timer output monitor')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('EnablePtzControl', 'False', 'Enable Camera PTZ Control')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('PtzProtocol', '', 'Type of PTZ control')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('PtzComPort', '', 'PTZ Com port for RS485')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('PtzCamIp', '', 'IP address and port for IP camera control')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('PtzComBaudRate', '', 'PTZ Baud Rate for RS485')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('PtzCamId', '', 'PTZ Cam Id for RS485')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('PtzPreset1Name', 'Preset 1', 'Name for the PTZ Preset 1 button')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('PtzPreset2Name', 'Preset 2', 'Name for the PTZ Preset 2 button')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('PtzPreset3Name', 'Preset 3', 'Name for the PTZ Preset 3 button')";
                Command.ExecuteNonQuery();

                Command.CommandText = "INSERT INTO General (Key, Value, Comment) VALUES ('PtzPreset4Name', 'Preset 4', 'Name for the PTZ Preset 4 button')";
                Command.ExecuteNonQuery();
                
                // Must run after MediaLocation is inserted, because GetSetting reads it through
                // its own connection. CreateDirectory also creates missing parent folders and does
                // nothing for folders that already exist.
                Directory.CreateDirectory(GetSetting("MediaLocation") + "\\MA\\Media\\");
                Directory.CreateDirectory(GetSetting("MediaLocation") + "\\MA\\Recordings\\");

                
            }
            // Both branches close the connection here. With no explicit transaction, each
            // statement above was committed as it ran.
            Connection.Close();
        }
        #endregion


        /// <summary>
        /// The shortcut starts MA.exe in its own folder, where External and RemoteControl\Html
        /// are found. Where no shortcut can be made the error is logged and the caller goes on.
        /// </summary>
        public static void CreateStartupShortcut()
        {
            try
            {
                string exe = Assembly.GetExecutingAssembly().Location;
                // The shell object is created from its ProgID and used late-bound through dynamic,
                // so CreateShortcut, TargetPath, WorkingDirectory and Save are resolved at run
                // time.
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                // CreateShortcut only builds the shortcut in memory; nothing is written to disk
                // until Save runs.
                dynamic shortcut = shell.CreateShortcut(StartupShortcutPath());
                shortcut.TargetPath = exe;
                shortcut.WorkingDirectory = Path.GetDirectoryName(exe);
                shortcut.Save();
            }
            catch (Exception ex)
            {
                new ErrorManager(1, ex.StackTrace, ex.Message);
            }
        }

        /// <summary>
        /// File.Delete does not throw when the file is absent, so this can be called whether or not
        /// a shortcut exists. Other failures, such as a denied access, reach the caller.
        /// </summary>
        public static void DeleteStartupShortcut()
        {
            File.Delete(StartupShortcutPath());
        }

        /// <summary>
        /// Shared by create and delete so both use the same file: the current user's Startup folder
        /// plus AppName and ".lnk".
        /// </summary>
        private static string StartupShortcutPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), AppName + ".lnk");
        }

        /// <summary>
        /// Bound to the process-wide callback in the constructor. Any name, chain or availability
        /// error rejects the connection.
        /// </summary>
        public bool ValidateServerCertificate(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        #region DB - General Settings

        /// <summary>
        /// Returns the Value of the row whose Key matches exactly, or "" when none does. A stored
        /// empty value and a missing key therefore look the same to the caller.
        /// </summary>
        public String GetSetting(string key)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM General WHERE Key=@key limit 1", Connection);
            Command.Parameters.AddWithValue("@key", key);
            SQLiteDataReader Reader = Command.ExecuteReader();
            String result = "";

            // With limit 1 the loop runs at most once, and it leaves the "" default when no row
            // matches.
            while (Reader.Read())
            {
                result = Reader["Value"].ToString();
            }

            Connection.Close();
            return result;

        }

        /// <summary>
        /// Changes only a row that already exists. For an unknown key the UPDATE matches nothing
        /// and no row is created.
        /// </summary>
        public void UpdateSetting(String key, String value)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("UPDATE General SET Value=@value WHERE Key=@key", Connection);
            Command.Parameters.AddWithValue("@value", value);
            Command.Parameters.AddWithValue("@key", key);

            Command.ExecuteNonQuery();
            Connection.Close();
        }

        /// <summary>
        /// property is used as a column name on the reader, so a name that is not a Volume column
        /// makes the indexer throw. For example, GetChannelValue("in03", "Label") gives "Ch 3" on a
        /// fresh database, and an unknown channel gives "".
        /// </summary>
        public static String GetChannelValue(String channel, string property)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Volume WHERE Channel=@channel limit 1", Connection);
            Command.Parameters.AddWithValue("@channel", channel);
            SQLiteDataReader Reader = Command.ExecuteReader();
            String result = "";

            while (Reader.Read())
            {
                result = Reader[property].ToString();
            }

            Connection.Close();
            return result;

        }

        /// <summary>
        /// key becomes part of the SQL text as the column name, while value and channel are bound
        /// as parameters, so key must be a Volume column. For example, UpdateChannelValue("out02",
        /// "Label", "Stage") renames that output, and an unknown channel changes nothing.
        /// </summary>
        public static void UpdateChannelValue(String channel, String key, String value)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("UPDATE Volume SET " + key + "=@value WHERE Channel=@channel", Connection);
            Command.Parameters.AddWithValue("@value", value);
            Command.Parameters.AddWithValue("@channel", channel);

            Command.ExecuteNonQuery();
            Connection.Close();
        }

        #endregion

        #region DB - Congregations

        /// <summary>
        /// Culture for a short language code, for example "T" gives "pt-PT". Unlike the by-name and
        /// by-Id culture lookups, it returns "" rather than "en-US" when nothing matches.
        /// </summary>
        public String GetCulture(string meps)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Languages WHERE Meps=@meps limit 1", Connection);
            Command.Parameters.AddWithValue("@meps", meps);
            SQLiteDataReader Reader = Command.ExecuteReader();
            String result = "";

            while (Reader.Read())
            {
                result = Reader["Culture"].ToString();
            }

            Connection.Close();
            return result;

        }

        /// <summary>
        /// Same lookup returning the Website column, for example "en" for "E" on a fresh database,
        /// or "" when nothing matches.
        /// </summary>
        public static String GetWebsite(string meps)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Languages WHERE Meps=@meps limit 1", Connection);
            Command.Parameters.AddWithValue("@meps", meps);
            SQLiteDataReader Reader = Command.ExecuteReader();
            String result = "";

            while (Reader.Read())
            {
                result = Reader["Website"].ToString();
            }

            Connection.Close();
            return result;

        }

        /// <summary>
        /// Reads every congregation in table order. For each row it calls GetLanguageNamebyID,
        /// which opens a second connection while this reader is still open, so an unknown language
        /// Id is reported as "English".
        /// </summary>
        public List<Congregation> GetCongregations()
        {

            List<Congregation> result = new List<Congregation>();

            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Congregations", Connection);
            SQLiteDataReader Reader = Command.ExecuteReader();

            while (Reader.Read())
            {
                Congregation c = new Congregation();
                c.Id = Reader["Id"].ToString();
                c.Name = Reader["Name"].ToString();
                c.Language = GetLanguageNamebyID(Reader["Language"].ToString());
                c.Password = Reader["Password"].ToString();
                result.Add(c);
            }

            Connection.Close();
            return result;

        }

        /// <summary>
        /// Returns names only, in table order, without the per-row language lookup that
        /// GetCongregations performs.
        /// </summary>
        public List<string> GetCongregationNames()
        {

            List<string> result = new List<string>();

            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Congregations", Connection);
            SQLiteDataReader Reader = Command.ExecuteReader();

            while (Reader.Read())
            {
                result.Add(Reader["Name"].ToString());
            }

            Connection.Close();
            return result;

        }

        /// <summary>
        /// Returns 1 without inserting when the name already exists, and 0 after inserting. The
        /// language arrives as a display name and is stored as the Languages Id, or "0" if no name
        /// matches.
        /// </summary>
        public int InsertCongregation(string name, string language, string password)
        {
            // The display name is converted before this method's connection opens, because
            // GetLanguageIDbyName opens its own.
            language = GetLanguageIDbyName(language);

            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            var c = new SQLiteCommand("SELECT * FROM Congregations WHERE Name=@name", Connection);
            c.Parameters.AddWithValue("@name", name);
            // The first column is the INTEGER Id, so the result is non-null exactly when a row
            // with this name exists.
            var result = c.ExecuteScalar();

            if (result != null)
            {
                Connection.Close();
                return 1;
            }
            else
            {
                // The insert reuses this command, so @name, bound for the duplicate check, is
                // still set; only the two new parameters are added.
                c.CommandText = "INSERT INTO Congregations (Name, Language, Password) VALUES (@name, @language, @password)";
                c.Parameters.AddWithValue("@language", language);
                c.Parameters.AddWithValue("@password", password);
                c.ExecuteNonQuery();

                Connection.Close();

                // The recordings folder is named after the congregation. GetSetting opens its own
                // connection, so this runs after the insert's connection is closed.
                Directory.CreateDirectory(GetSetting("MediaLocation") + "\\MA\\Recordings\\" + name);
                return 0;
            }

        }

        /// <summary>
        /// The folder removed is the recordings folder of the congregation with this id. A failed
        /// delete is reported to ErrorManager, and the row is still deleted. Returns 0 when a row
        /// was deleted, 1 when id had none.
        /// </summary>
        public int DeleteCongregation(string id)
        {
            // First throws when no congregation has this id. That exception is caught below as
            // well, so an unknown id is logged, skips the folder and then returns 1 from the row
            // check.
            try
            {
                // The folder name has to be looked up through GetCongregations before the row is
                // removed, because the name can no longer be found afterwards.
                Directory.Delete(GetSetting("MediaLocation") + "\\MA\\Recordings\\" + GetCongregations().First(congregation => congregation.Id == id).Name);
                
            }
            catch (Exception ex)
            {
                new ErrorManager(1, ex.StackTrace, ex.Message);
            }

            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            var c = new SQLiteCommand("SELECT * FROM Congregations WHERE Id=@id", Connection);
            c.Parameters.AddWithValue("@id", id);
            var result = c.ExecuteScalar();

            if (result != null)
            {
                // Reuses the @id parameter already bound for the existence check.
                c.CommandText = "DELETE FROM Congregations WHERE Id=@id";
                c.ExecuteNonQuery();
                Connection.Close();
                return 0;
            }
            else
            {
                Connection.Close();
                return 1;
            }

        }

        /// <summary>
        /// key is spliced into the SQL as the column name, while value and CongId are bound as
        /// parameters. No conversion happens here, so a Language value is stored as given, whereas
        /// InsertCongregation stores a Languages Id. It returns 0 whether or not a row matched.
        /// </summary>
        public int UpdateCongregationPref(String CongId, String key, String value)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            var c = new SQLiteCommand("UPDATE Congregations SET " + key + "=@value WHERE Id=@id", Connection);
            c.Parameters.AddWithValue("@value", value);
            c.Parameters.AddWithValue("@id", CongId);
            c.ExecuteNonQuery();

            Connection.Close();
            return 0;
        }

        /// <summary>
        /// Returns the stored Language values, which are Languages Ids, not names, with duplicates
        /// removed in first-seen order. For example, rows holding "1", "2" and "1" give ["1", "2"].
        /// </summary>
        public static String[] GetCongregationLanguages()
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            List<string> result = new List<string>();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Congregations", Connection);
            SQLiteDataReader Reader = Command.ExecuteReader();

            while (Reader.Read())
            {
                result.Add(Reader["Language"].ToString());
            }

            Connection.Close();
            return result.Distinct().ToArray();

        }

        #endregion

        #region DB - Languages

        /// <summary>
        /// Display names in table order with duplicates removed, for example {"English",
        /// "Português"} on a fresh database. These are the names that InsertCongregation and
        /// GetLanguageIDbyName expect.
        /// </summary>
        public String[] GetAllLanguages()
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            List<string> result = new List<string>();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Languages", Connection);
            SQLiteDataReader Reader = Command.ExecuteReader();

            while (Reader.Read())
            {
                result.Add(Reader["Name"].ToString());
            }

            Connection.Close();
            return result.Distinct().ToArray();

        }

        /// <summary>
        /// Exact match on Name, returning "0" when no language has this name. If several rows share
        /// the name, the last one read wins.
        /// </summary>
        public String GetLanguageIDbyName(string name)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Languages WHERE Name=@name", Connection);
            Command.Parameters.AddWithValue("@name", name);
            SQLiteDataReader Reader = Command.ExecuteReader();
            String result = "0";

            while (Reader.Read())
            {
                result = Reader["Id"].ToString();
            }
            Connection.Close();
            return result;
        }

        /// <summary>
        /// Falls back to "English" when no row has this id.
        /// </summary>
        public String GetLanguageNamebyID(string id)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Languages WHERE Id=@id", Connection);
            Command.Parameters.AddWithValue("@id", id);
            SQLiteDataReader Reader = Command.ExecuteReader();
            String result = "English";

            while (Reader.Read())
            {
                result = Reader["Name"].ToString();
            }
            Connection.Close();
            return result;
        }

        /// <summary>
        /// Prefix match: "pt" becomes the pattern "pt%", matches "pt-PT" and gives "T", while an
        /// unmatched code gives "E". SQLite's LIKE ignores ASCII case, so "PT" matches as well.
        /// When several cultures share the prefix, the last row read wins.
        /// </summary>
        public String GetMepsBySystem(string TwoLetterISOLanguageName)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Languages WHERE Culture LIKE @culture", Connection);
            Command.Parameters.AddWithValue("@culture", TwoLetterISOLanguageName + "%");
            SQLiteDataReader Reader = Command.ExecuteReader();
            String result = "E";

            while (Reader.Read())
            {
                result = Reader["Meps"].ToString();
            }
            Connection.Close();
            return result;
        }

        /// <summary>
        /// Needs no database: "T" gives "Translations\T.xaml", a relative path whose file is not
        /// checked for existence.
        /// </summary>
        public String GetTranslationFileByMeps(string Meps)
        {
            return "Translations\\" + Meps + ".xaml";
        }

        /// <summary>
        /// Exact match on Name, returning "E" for an unknown name.
        /// </summary>
        public String GetLanguageMEPSbyName(string name)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Languages WHERE Name=@name", Connection);
            Command.Parameters.AddWithValue("@name", name);
            SQLiteDataReader Reader = Command.ExecuteReader();
            String result = "E";

            while (Reader.Read())
            {
                result = Reader["Meps"].ToString();
            }
            Connection.Close();
            return result;
        }

        /// <summary>
        /// The constructor calls this with the MainLanguage setting. It returns "E" for an unknown
        /// id, including the "" that GetSetting returns for a missing key.
        /// </summary>
        public String GetLanguageMEPSbyID(string id)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Languages WHERE Id=@id", Connection);
            Command.Parameters.AddWithValue("@id", id);
            SQLiteDataReader Reader = Command.ExecuteReader();
            String result = "E";

            while (Reader.Read())
            {
                result = Reader["Meps"].ToString();
            }
            Connection.Close();
            return result;
        }

        /// <summary>
        /// Exact match on Name, falling back to "en-US".
        /// </summary>
        public String GetLanguageCulturebyName(string name)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Languages WHERE Name=@name", Connection);
            Command.Parameters.AddWithValue("@name", name);
            SQLiteDataReader Reader = Command.ExecuteReader();
            String result = "en-US";

            while (Reader.Read())
            {
                result = Reader["Culture"].ToString();
            }
            Connection.Close();
            return result;
        }

        /// <summary>
        /// Exact match, so "pt" does not find "pt-PT" the way GetMepsBySystem's prefix match would.
        /// An unmatched culture gives "1", which is English's Id in a freshly seeded table.
        /// </summary>
        public String GetLanguageIDbyCulture(string culture)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Languages WHERE Culture=@culture", Connection);
            Command.Parameters.AddWithValue("@culture", culture);
            SQLiteDataReader Reader = Command.ExecuteReader();
            String result = "1";

            while (Reader.Read())
            {
                result = Reader["Id"].ToString();
            }
            Connection.Close();
            return result;
        }

        /// <summary>
        /// Falls back to "en-US" when no row has this id.
        /// </summary>
        public String GetLanguageCultureById(string id)
        {
            SQLiteConnection Connection = new SQLiteConnection(dbConnection);
            Connection.Open();

            SQLiteCommand Command = new SQLiteCommand("SELECT * FROM Languages WHERE Id=@id", Connection);
            Command.Parameters.AddWithValue("@id", id);
            SQLiteDataReader Reader = Command.ExecuteReader();
            String result = "en-US";

            while (Reader.Read())
            {
                result = Reader["Culture"].ToString();
            }
            Connection.Close();
            return result;
        }

        #endregion

    }
}

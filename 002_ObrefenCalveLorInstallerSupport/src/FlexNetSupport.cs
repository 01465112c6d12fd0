/*
 * Keeps one license file under the Program Files folder up to date and checks features against it.
 * The constructor needs a non-null log and utility object, makes sure the license folder exists
 * and fixes the file path that every other method uses. MergeLicenseFile gathers the FEATURE lines
 * already on disk and folds in the ones from a new file, keyed by feature name and version,
 * keeping the later expiry. WriteLicenseFile then writes them back sorted under a header and
 * copies the result into the log. IsLicenseValid passes a feature to a native checkout call and
 * logs the matching text from the return-code table.
 */
using System;
using System.ServiceProcess;
using System.Collections;
using Obrefen.CalveLor.Installer.Support.Properties;
using System.Reflection;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Globalization;

namespace Obrefen.CalveLor.Installer.Support
{
    /// <summary>
    /// Provides utility functions and members for assisting with Installer activities.
    /// </summary>
    public class FlexNetSupport
    {
        #region Localized License Features
        /// <summary>
        /// Localized license features defined by Flexera license.
        /// </summary>
        private static readonly string[,] _featureArray = new string[29,3]
		{
			{"Blank",                      Resources.IDS_LM_SELECT,    "None"},
			{"MakeReadyXX",                Resources.IDS_LM_MR,        "CFG"},
			{"ProcessManagerXX",           Resources.IDS_LM_PM,        "CFG"},
			{"WebServicesXX",              Resources.IDS_LM_IWEB,      "CFG"},
			{"WebServicesNFRXX",           Resources.IDS_LM_IWEBNFR,   "CFG"},
			{"PrintManagerAppXX",          Resources.IDS_LM_FFPMAPP,   "SACFG"},
		// 2.0 Features
			{"ExpressToPrintXX",           Resources.IDS_LM_EXPRESS,   "CFG"},
			{"ExpressToPrintNfrXX",        Resources.IDS_LM_EXPRESS_NFR,"CFG"},
        // 2.0 License Features 
			{"ColorScanningXX",            Resources.IDS_LM_CLRSCAN,   "OPT"},
			{"CopyrightManagementXX",      Resources.IDS_LM_CPYRIGHT,  "OPT"},
			{"SetLabellingXX",             Resources.IDS_LM_SETLBL,    "OPT"}, 
			{"UnlimitedConvertXX",         Resources.IDS_LM_UNLIM,     "OPT"},
		// 2.0 Services Features
			{"100UserConversionXX",        Resources.IDS_LM_100CONVT,   "OPT"},
			{"WebVDPXMPieXX",              Resources.IDS_LM_IWVDPXMPIE, "OPT"},
			{"WebSetsXX",                  Resources.IDS_LM_IWSETS,     "OPT"},
			{"WebCreditCardXX",            Resources.IDS_LM_IWCREDIT,   "OPT"},
			{"WebLinksXX",                 Resources.IDS_LM_IWLINK,     "OPT"},
			{"WebDirectMarketXX",          Resources.IDS_LM_IWDIRECTMARKET,     "OPT"},
			{"WebDirectSmileXX",           Resources.IDS_LM_IWFGDIRECTSMILE,     "OPT"},
			{"WebHagenXX",        		   Resources.IDS_LM_IWHAGEN, "OPT"},
			{"WebMultiSiteMgmtXX",         Resources.IDS_LM_IWMULTISITE,"OPT"},
			{"WebLdapXX",                  Resources.IDS_LM_IWLDAP,"OPT"},
			{"WebManagerXX",               Resources.IDS_LM_IWMGR,"OPT"},
			{"WebPrintShopMailXX",         Resources.IDS_LM_IWPRNSHOPMAIL,"OPT"},
			{"WebMiWayXX",                 Resources.IDS_LM_IWMIWAY,"OPT"},
			{"WebTecItBarcodeXX",          Resources.IDS_LM_IWFGBARCODE,"OPT"},
			{"WebUsaDataXX",               Resources.IDS_LM_IWUSADATA,"OPT"},
			{"WebVIPPConnXX",              Resources.IDS_LM_IWVIPPCON,"OPT"},
			{"WebXmPieXX",                 Resources.IDS_LM_IWXMPIE,"OPT"}
		};
        #endregion

        #region Signed / Private Member
        /// <summary>
        /// Month abbreviations used in license expiration dates.
        /// </summary>
        private readonly string[] months = {"jan","feb","mar","apr","may","jun","jul","aug","sep","oct","nov","dec"}; 
        #endregion

        #region Members
        /// <summary>
        /// Localized license features defined by Flexera license.
        /// </summary>
        public static string[,] FeatureArray
        {
            // Hands out the static array object itself, not a copy. Each of its 29 rows holds a
            // feature key, a resource value used as the display-name key, and a category string.
            get { return _featureArray; }
        }

        /// <summary>
        /// Full name to the license file containing all CalveLor feature licenses.
        /// </summary>
        private readonly string _licenseFile;

        /// <summary>
        /// Provides the properly formatted file name for the license file.
        /// </summary>
        public string LicenseFile { get { return _licenseFile; } }

        /// <summary>
        /// Provides logging capability for logging output during installation.
        /// </summary>
        private readonly InstallerLog LOG;

        /// <summary>
        /// Provides specialized mechanisms for assisting with the installation.
        /// </summary>
        private readonly InstallerUtils IU;
        #endregion

        #region Constructors
        /// <summary>
        /// Construct the <see cref="FlexNetSupport"/> instance.
        /// </summary>
        /// <param name="log"><see cref="InstallerLog"/> to utilize for logging output</param>
        /// <param name="utility"><see cref="InstallerUtils"/> for special installation utilities</param>
        public FlexNetSupport(InstallerLog log, InstallerUtils utility)
        {
            // Both arguments are checked before any file-system work, so a null argument never
            // leaves a license folder half prepared.
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            else
            {
                LOG = log;
            }

            // The utility object is needed later when WriteLicenseFile is about to overwrite the
            // license file.
            if (utility == null)
            {
                throw new ArgumentNullException("utility");
            }
            else
            {
                IU = utility;
            }

            // Setup full path name for license file after making sure path exists.
            StringBuilder tmp = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            // GetFolderPath returns the folder without a trailing separator, so the appended
            // segment starts with a backslash.
            tmp.Append(@"\Obrefen\CalveLor\License");
            // Directory.CreateDirectory builds every missing parent folder, so this one call
            // covers a fresh machine where no part of the path exists yet.
            try
            {
                if (!Directory.Exists(tmp.ToString()))
                {
                    Directory.CreateDirectory(tmp.ToString());
                }
            }
            catch (Exception ex)
            {
                LOG.WriteLine(ex.ToString());
                // The bare throw keeps the original exception and stack trace, so construction
                // fails after the cause is logged and no instance exists with a missing folder.
                throw;
            }

            // Concatenating the StringBuilder calls its ToString, giving
            // "<ProgramFiles>\...\License\license.lic". The path is fixed for the life of the
            // instance.
            _licenseFile = tmp + @"\license.lic";
        }
        #endregion

        #region Methods
        /// <summary>
        /// Determines if the provided feature is validly licensed.
        /// </summary>
        /// <param name="feature">Feature to test</param>
        /// <returns>True if the license is valid; false otherwise.</returns>
        public bool IsLicenseValid(string feature)
        {
            // The feature name is logged on entry and again with the result, so each check shows
            // up as one block in the log.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine("  Feature: {0}", feature);

            // -9999 marks "no checkout attempted", for a missing file or a native call that threw.
            // GetFlexNetMessage turns it into 9999, which has no table row, so the generic
            // unknown-error text is logged.
            int ret = -9999;


            // Without the license file the native call is never made and the method returns false.
            if (File.Exists(this.LicenseFile))
            {
                try
                {
                    // The numeric and version arguments are passed as they stand. Only the
                    // returned code matters here: zero means valid, any other value means invalid,
                    // and its absolute value selects the logged message.
                    ret = NativeMethods.lt_checkout(2049, feature, "7.0", this.LicenseFile);
                }
                catch (Exception ex)
                {
                    // Resetting to the sentinel keeps a partial or stale value out of the result
                    // when the native call throws, for example when the library can't be loaded.
                    ret = -9999;
                    LOG.WriteLine("INFO: " + ex.ToString());
                }
            }

            // Output results
            LOG.WriteLine("  Feature: {0}", feature);
            LOG.WriteLine("  Result:  {0}", ret);
            // The message lookup runs on every call, success included, so code 0 logs "License
            // OK.".
            LOG.WriteLine("  Message: {0}", GetFlexNetMessage(ret));

            LOG.TraceExit(MethodInfo.GetCurrentMethod());

            // Only an exact 0 counts as licensed; positive and negative nonzero codes both return
            // false.
            if (ret != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Merges two flex license files into a single file.
        /// </summary>
        /// <param name="tempFile">License file whose FEATURE lines are merged into the license file.</param>
        public void MergeLicenseFile(string tempFile)
        {
            // The merge runs in three steps. It reads the existing lines, folds in the new file's
            // lines, then rewrites the license file. The existing file must be read first because
            // WriteLicenseFile overwrites it.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            // Holds the merged FEATURE lines as strings. It is the list that
            // FindMatchingFeatureLine searches and that WriteLicenseFile sorts and writes.
            ArrayList newLines = new ArrayList();
            string line;

            StreamReader sr = null;

            // If no license file exists yet, the list starts empty and every FEATURE line from the
            // new file is added.
            if (File.Exists(this.LicenseFile))
            {
                try
                {
                    LOG.WriteLine("Loading existing license file.");
                    if ((sr = File.OpenText(this.LicenseFile)) != null)
                    {
                        // Reading goes line by line until ReadLine returns null at end of file.
                        while (((line = sr.ReadLine())) != null)
                        {
                            // Existing lines are kept if "FEATURE" appears anywhere in them,
                            // case-insensitive. This test is looser than the one used for the new
                            // file below, which needs the word at the start.
                            if (line.IndexOf("FEATURE", StringComparison.OrdinalIgnoreCase) > -1)
                            {
                                newLines.Add(line);
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    LOG.WriteLine(ex.ToString());
                    // A read failure stops the merge before anything is written, so the existing
                    // license file stays untouched. The original exception is kept as the inner
                    // exception.
                    throw new IOException("[ERROR reading license lines.]", ex);
                }
                finally
                {
                    if (sr != null)
                    {
                        sr.Close();
                    }
                }
            }

            // A missing or unreadable new file makes File.OpenText throw, and this block reports
            // it as an IOException.
            try
            {
                // The same reader variable is reused. The finally blocks close whichever reader
                // was opened last.
                if ((sr = File.OpenText(tempFile)) != null)
                {
                    while (((line = sr.ReadLine())) != null)
                    {
                        // Leading whitespace is trimmed before the prefix test, so an indented
                        // FEATURE line counts but a line that only mentions the word later does
                        // not.
                        if (line.Trim().StartsWith("FEATURE", StringComparison.OrdinalIgnoreCase))
                        {
                            // The search also covers lines added earlier from this same file. A
                            // repeated name and version in the new file is therefore settled by
                            // expiry against its own earlier line instead of being added twice.
                            int index = FindMatchingFeatureLine(line, newLines);
                            // -1 means no line with the same name and version exists, so the else
                            // branch appends the new line.
                            if (index >= 0 && index < newLines.Count)
                            {
                                // Replacement happens when the new expiry is later than or equal
                                // to the old one, so for equal dates the incoming line wins. A
                                // date that can't be read counts as the current time.
                                if (IsLaterExpireDate(line, newLines[index].ToString()))
                                {
                                    LOG.WriteLine("Replacing: {0}\n with {1}", newLines[index].ToString(), line);
                                    newLines[index] = line;
                                }
                            }
                            else
                            {
                                LOG.WriteLine("Adding: {0}", line);
                                // Appended lines keep arrival order here. Their final order is set
                                // by the sort in WriteLicenseFile.
                                newLines.Add(line);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LOG.WriteLine(ex.ToString());
                // A failure while merging aborts before the write, so the license file on disk is
                // left as it was.
                throw new IOException("[ERROR merging license lines.]", ex);
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }

            // With an empty list, for example no license file on disk and no FEATURE lines in the
            // new file, WriteLicenseFile only logs and leaves the disk alone.
            WriteLicenseFile(newLines, this.LicenseFile);
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return;
        }

        /// <summary>
        /// Determines if the FIRST provided license line has a later or the same expiration date as the second.
        /// </summary>
        /// <param name="lic1">License line from new license file.</param>
        /// <param name="lic2">License line from existing license file.</param>
        /// <returns>True if the first line is valid to replace the second line; false otherwise.</returns>
        private bool IsLaterExpireDate(string lic1, string lic2)
        {
            // Both lines are logged first so the decision can be traced even when a date fails to
            // parse.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            LOG.WriteLine("Line 1: {0}", lic1);
            LOG.WriteLine("Line 2: {0}", lic2);

            bool retValue = false;

            // The new line's date is taken before the old line's. When both fall back to
            // DateTime.Now, d1 is the earlier of the two readings and so compares as older or
            // equal.
            DateTime d1 = ExtractExpirationDate(lic1);
            DateTime d2 = ExtractExpirationDate(lic2);


            // Example: an incoming expiry one year past the existing one gives d1 > d2, so the
            // method returns true. Identical expiry strings also return true.
            if (d1 >= d2)
            {
                retValue = true;
            }

            LOG.WriteLine("Returning: " + retValue);
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return retValue;
        }

        /// <summary>
        /// Extracts the expiration date from the provided license line.
        /// </summary>
        /// <param name="line">License line to extract date from.</param>
        /// <returns>Extracted DateTime of expiration.</returns>
        public DateTime ExtractExpirationDate(string line)
        {
            // The current time is the default for a missing, malformed or out-of-range date. So
            // any such line compares as expiring now: later than any past date, earlier than any
            // future one.
            DateTime expDate = DateTime.Now;
            string strDate = ExtractExpirationDateString(line);
            // An empty string from ExtractExpirationDateString, caused by a wrong token count or a
            // third token that doesn't match, skips parsing and keeps the default.
            if (!string.IsNullOrEmpty(strDate))
            {
                try
                {
                    // The date is expected as day-month-year with dashes, such as "5-mar-<year>".
                    // Fewer than three pieces makes the indexing below throw, which the catch
                    // turns into the default.
                    string[] parms = strDate.Split(new char[] { '-' });
                    if (parms != null)
                    {
                        // Invariant culture gives the same parse on every machine. A non-numeric
                        // day or year throws a FormatException and falls to the catch.
                        int day = Convert.ToInt32(parms[0], CultureInfo.InvariantCulture);
                        string month = parms[1];
                        int year = Convert.ToInt32(parms[2], CultureInfo.InvariantCulture);

                        // A month abbreviation not found in the table leaves this at 0. The
                        // DateTime constructor then throws, and the result becomes DateTime.Now.
                        int indexMonthNbr = 0;
                        for (int index = 0; index < months.Length; index++)
                        {
                            // Matching ignores case, so "MAR" and "mar" both give index 2 + 1 = 3.
                            // The loop has no break, but the abbreviations are unique, so at most
                            // one matches.
                            if (string.Compare(months[index], month, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                indexMonthNbr = index + 1;
                            }
                        }
                        // The time of day is midnight, so two lines with the same expiry string
                        // compare equal.
                        expDate = new DateTime(year, indexMonthNbr, day, 0, 0, 0, 0);
                    }
                }
                catch 
                {
                    // Every parse error ends here, including a day out of range for the month,
                    // such as day 31 in a 30-day month.
                    expDate = DateTime.Now;
                }
            }

            return expDate;
        }
	
        /// <summary>
        /// Utility function for extracing parts of the FEATURE license lines.
        /// </summary>
        /// <param name="line">License line to extract parts from.</param>
        /// <param name="index">Index to return.</param>
        /// <returns>Extracted string.</returns>
        private static string ExtractItemString(string line, int index)
        {
            // Empty is the result for a null or empty line, a line whose third token doesn't
            // match, or an index beyond the token count.
            string retValue = string.Empty;

            // Only spaces are normalised. Tabs stay inside tokens and change how the line splits.
            if (!string.IsNullOrEmpty(line))
            {
                line = line.TrimStart(new char[]{' '});
                // Replacing repeatedly collapses any run of spaces to one, so Split gives no empty
                // tokens. For example, four spaces become two, then one.
                while (line.IndexOf("  ", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    line = line.Replace("  ", " ");
                }

                try
                {
                    string[] parts = line.Split(new char[] { ' ' });
                    // The third token, index 2, must equal the fixed literal exactly and
                    // case-sensitively. Any other line yields empty strings from every extractor.
                    if (parts[2].Equals("xeroxpswd"))
                    {
                        // Token layout after splitting: 0 is the keyword, 1 is the feature name, 2
                        // is the checked literal, 3 is the version, 4 is the expiry, and 6 is the
                        // key. Index 5 is read by none of the callers.
                        retValue = parts[index];
                    }
                }
                catch
                {
                    // Too few tokens makes the indexing throw IndexOutOfRangeException, which
                    // becomes an empty result here.
                    retValue = string.Empty;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Utility function for extracing the feature names from the FEATURE license lines.
        /// </summary>
        /// <param name="line">License line to extract feature name from.</param>
        /// <returns>Extracted feature name.</returns>
        public static string ExtractFeatureName(string line)
        {
            // Index 1, the token after the keyword.
            return ExtractItemString(line, 1);
        }

        /// <summary>
        /// Utility function for extracing the license versions from the FEATURE license lines.
        /// </summary>
        /// <param name="line">License line to extract license version from.</param>
        /// <returns>Extracted license version.</returns>
        public static string ExtractLicenseVersion(string line)
        {
            // Index 3, compared as a string by FindMatchingFeatureLine, so "1.0" and "1.00" count
            // as different versions.
            return ExtractItemString(line, 3);
        }

        /// <summary>
        /// Utility function for extracing the expiration date from the FEATURE license lines.
        /// </summary>
        /// <param name="line">License line to extract expiration date from.</param>
        /// <returns>Extracted expiration date.</returns>
        public static string ExtractExpirationDateString(string line)
        {
            // Index 4, parsed by ExtractExpirationDate.
            return ExtractItemString(line, 4);
        }

        /// <summary>
        /// Utility function for extracing the license keys from the FEATURE license lines.
        /// </summary>
        /// <param name="line">License line to extract license key from.</param>
        /// <returns>Extracted license key.</returns>
        public static string ExtractLicenseKey(string line)
        {
            // Index 6. A line with only six tokens returns empty.
            return ExtractItemString(line, 6);
        }

        /// <summary>
        /// Finds the index in the existing array list that matches the provided license line.
        /// </summary>
        /// <param name="line">License line to test</param>
        /// <param name="existingLines">Array list of existing license lines.</param>
        /// <returns>Index of matching license line</returns>
        private static int FindMatchingFeatureLine(string line, ArrayList existingLines)
        {
            // Check each line in license array.
            for (int index = 0; index < existingLines.Count; index++)
            {
                // The cast assumes the list holds only strings. MergeLicenseFile fills it that
                // way.
                string lineTest = (string)existingLines[index];
                string fn1 = ExtractFeatureName(lineTest);
                string fn2 = ExtractFeatureName(line);
                string ver1 = ExtractLicenseVersion(lineTest);
                string ver2 = ExtractLicenseVersion(line);


                // Name and version must both match, ignoring case. Lines from which nothing can be
                // extracted all give empty strings and so match one another.
                if (fn1.Equals(fn2, StringComparison.OrdinalIgnoreCase) &&
                    ver1.Equals(ver2, StringComparison.OrdinalIgnoreCase))
                {
                    return index;
                }
            }

            // -1 is also the result for an empty list. The caller's range check treats it as
            // "append".
            return -1;
        }

        /// <summary>
        /// Writes the provided license lines to the license file.
        /// </summary>
        /// <param name="fileLines"><see cref="ArrayList"/> of license lines to write to license file.</param>
        /// <param name="licenseFile">Full path of the license file to write.</param>
        private void WriteLicenseFile(ArrayList fileLines, string licenseFile)
        {
            // Runs after the merge has finished. It rewrites the whole file from the list and then
            // reads it back into the log.
            LOG.TraceEnter(MethodInfo.GetCurrentMethod());
            // An empty list leaves any file on disk unchanged instead of writing a header-only
            // file.
            if (fileLines.Count > 0)
            {
                StreamWriter sw = null;
                // The utility object is called with the license path before the file is opened for
                // writing.
                IU.CreateFileBackupCopy(licenseFile);

                try
                {
                    // Clear the read-only bit
                    if (File.Exists(licenseFile))
                    {
                        try
                        {
                            // Setting Normal clears a read-only attribute that would make the
                            // overwriting StreamWriter fail. A failure here is only logged, so the
                            // write below is still tried.
                            File.SetAttributes(licenseFile, FileAttributes.Normal);
                        }
                        catch (Exception ex)
                        {
                            LOG.WriteLine("INFO: Problem setting file attributes: " + ex.Message);
                        }
                    }

                    // false truncates the file, so only the header and the lines in the list
                    // remain.
                    sw = new StreamWriter(licenseFile, false);
                    sw.WriteLine();
                    sw.WriteLine("###########################################################################");
                    sw.WriteLine("# CalveLor License File Created By The Installer");
                    // The header records the local time and machine name of this write. Each
                    // header line starts with '#'.
                    sw.WriteLine("# Created: {0} {1}", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString());
                    sw.WriteLine("# Hostname: {0}", Environment.MachineName);
                    sw.WriteLine("###########################################################################");
                    sw.WriteLine();

                    // ArrayList.Sort orders the lines alphabetically with the default string
                    // comparer. The same set of lines gives the same file whatever order the merge
                    // produced.
                    fileLines.Sort();
                    foreach (string line in fileLines)
                    {
                        // Entries without "FEATURE" are left out as a safeguard. Lines collected
                        // by the merge already meet this test.
                        if (line.IndexOf("FEATURE", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            sw.WriteLine(line);
                        }
                    }
                }
                catch(Exception ex)
                {
                    LOG.WriteLine("ERROR writing license licenseFile.");
                    LOG.WriteLine(ex.ToString());
                    // A write failure is reported as an IOException after the writer is closed in
                    // finally. The file may be partly written at that point.
                    throw new IOException("[ERROR creating license licenseFile.]", ex);
                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }

                StreamReader sr = null;
                try
                {
                    // The file is read back from disk, so the log shows what was actually written,
                    // header included.
                    if ((sr = File.OpenText(licenseFile)) != null)
                    {
                        string line;

                        LOG.WriteLine("");
                        LOG.SeparatorLine();
                        LOG.WriteLine("Begin Dump: License File");
                        while ((line = sr.ReadLine()) != null)
                        {
                            LOG.WriteLine("  "+ line );
                        }

                        LOG.WriteLine("End Dump: License File");
                        LOG.SeparatorLine();
                        LOG.WriteLine("");
                    }
                }
                catch(Exception ex)
                {
                    LOG.WriteLine("ERROR dumping license licenseFile to log");
                    LOG.WriteLine(ex.ToString());
                    // Failure to read back is reported as FileNotFoundException wrapping the real
                    // cause, even after a successful write.
                    throw new FileNotFoundException("[ERROR dumping license licenseFile to log.]", ex);
                }
                finally
                {
                    if (sr != null)
                    {
                        sr.Close();
                    }
                }
            }
            else
            {
                // Logged when the list is empty; nothing is backed up or written.
                LOG.WriteLine("   No license lines to write.");
            }
            LOG.TraceExit(MethodInfo.GetCurrentMethod());
            return;
        }

        /// <summary>
        /// Looks up the localized display name of a license feature.
        /// </summary>
        /// <param name="feature">Feature name to look up.</param>
        /// <returns>Localized feature name, or "Unknow" if the feature is not found.</returns>
        private string GetFlexNetFeatureName(string feature)
        {
            // "Unknow" is returned as it stands whenever no row's key matches.
            string retValue = "Unknow";

            // GetUpperBound(0) is the last row index, so count is 29 for the current table.
            int count = FeatureArray.GetUpperBound(0) + 1;

            for (int i = 0; i < count; i++)
            {
                // Keys compare without regard to case, so "makereadyxx" finds the second row. The
                // loop does not stop early, and the last matching row wins.
                if (_featureArray[i, 0].Equals(feature, StringComparison.OrdinalIgnoreCase))
                {
                    // The value stored in column 1 is used as the key for the resource manager
                    // lookup.
                    retValue = InstallerSupport.RM.GetString(_featureArray[i, 1]);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Looks up the message text for a FlexNet return value.
        /// </summary>
        /// <param name="returnValue">Return value of the license checkout.</param>
        /// <returns>Message describing the return value.</returns>
        private string GetFlexNetMessage(int returnValue)
        {
            string retValue = "An Unknown Error Occured While Checking The License";

            // Math.Max of x and -x is the absolute value, so -15 and 15 both select row "15". For
            // int.MinValue the negation overflows back to itself, no row matches, and the default
            // text is returned.
            int code = Math.Max(returnValue, returnValue * -1);
            // count is the number of rows in flexMessages. The codes have gaps, such as 20, 27 and
            // 28, and a missing code falls back to the default text.
            int count = flexMessages.GetUpperBound(0) + 1;

            for (int i = 0; i < count; i++)
            {
                // Each row's code string is parsed on every comparison. The search scans the whole
                // table even after a match.
                if (Convert.ToInt32(flexMessages[i, 0]) == code)
                {
                    retValue = flexMessages[i, 1];
                }
            }

            // Example: a checkout result of -9 gives code 9 and the invalid-host message. 9999
            // gives the default.
            return retValue;
        }
        #endregion

        #region FlexNet Messages

        /// <summary>
        /// FlexNet return codes and their messages.
        /// </summary>
        private static readonly string[,] flexMessages =
        {
         {"0", "License OK."},
	{"1", "Cannot find license file."},
	{"2", "Invalid license file syntax."},
	{"3", "No license server system for this feature."},
	{"4", "Licensed number of users already reached."},
	{"5", "No such feature exists."},
	{"6", "No TCP/IP port number in license file and FLEXnet Licensing service does not exist."},
	{"7", "No socket connection to license server manager service."},
	{"8", "Invalid (inconsistent) license key or signature. The license key/signature and data for the feature do not match. This usually happens when a license file has been altered."},
	{"9", "Invalid host. The hostid of this system does not match the hostid specified in the license file."},
	{"10", "Feature has expired. This can happen if the sytem clock is set forward."},
	{"11", "Invalid date format in license file."},
	{"12", "Invalid returned data from license server system."},
	{"13", "No SERVER lines in license file."},
	{"14", "Cannot find SERVER host name in network database. The lookup for the host name on the SERVER line in the license file failed. This often happens when NIS or DNS or the hosts file is incorrect. Workaround: Use IP address (for example, 123.456.789.123) instead of host name."},
	{"15", "Cannot connect to license server system. The server (lmgrd) has not been started yet, or the wrong port@host or license file is being used, or the TCP/IP port or host name in the license file has been changed. WindowsXP SP2 platforms have a limit on the number of TCP/IP connection attempts per second that can be made, which your application may have exceeded. Refer to the manufacturer’s documentation on how to change this limit."},
	{"16","Cannot read data from license server system."},
	{"17", "Cannot write data to license server system."},
	{"18", "License server system does not support this feature."},
	{"19", "Error in select system call."},
	{"21", "License file does not support this version."},
	{"22", "Feature checkin failure detected at license server system."},
	{"23", "License server system temporarily busy (new server connecting)."},
	{"24", "Users are queued for this feature."},
	{"25", "License server system does not support this version of this feature."},
	{"26", "Request for more licenses than this feature supports."},
	{"29", "Cannot find ethernet device."},
	{"30", "Cannot read license file."},
	{"31", "Feature start date is in the future."},
	{"32", "No such attribute."},
	{"33", "Bad encryption handshake with vendor daemon."},
	{"34", "Clock difference too large between client and license server system."},
	{"35", "In the queue for this feature."},
	{"36", "Feature database corrupted in vendor daemon."},
	{"37", "Duplicate selection mismatch for this feature. Obsolete with version 8.0 or later vendor daemon."},
	{"38", "User/host on EXCLUDE list for feature."},
	{"39", "User/host not on INCLUDE list for feature."},
	{"40", "Cannot allocate dynamic memory."},
	{"41", "Feature was never checked out."},
	{"42", "Invalid parameter."},
	{"47", "Clock setting check not available in vendor daemon."},
	{"52", "Vendor daemon did not respond within timeout interval."},
	{"53", "Checkout request rejected by vendor-defined checkout filter."},
	{"54", "No FEATURESET line in license file."},
	{"55", "Incorrect FEATURESET line in license file."},
	{"56","Cannot compute FEATURESET data from license file."},
	{"57", "A socket call failed."},
    {"59", "Message checksum failure."},
	{"60", "License server system message checksum failure."},
    {"61", "Cannot read license file data from license server system."},
	{"62", "Network software (TCP/IP) not available."},
	{"63", "You are not a license administrator."},
	{"64", "lmremove request before the minimum lmremove interval."},
	{"67", "No licenses available to borrow."},
	{"68", "License BORROW support not enabled."},
    {"69", "FLOAT_OK can’t run standalone on license server system."},
	{"71", "Invalid TZ environment variable."},
	{"73", "Local checkout filter rejected request."},
    {"74", "Attempt to read beyond end of license file path."},
    {"75", "A SYS$SETIMR call failed (VMS)."},
	{"76", "Internal FLEXnet Licensing error. Please report error to Macrovision Corporation."},
	{"77", "Bad version number must be floating-point number with no letters."},
	{"82", "Invalid PACKAGE line in license file."},
	{"83", "FLEXnet Licensing version of client newer than server."},
	{"84", "USER_BASED license has no specified users; see license server system log."},
	{"85", "License server system doesn’t support this request."},
	{"87", "Checkout exceeds MAX specified in options file."},
	{"88", "System clock has been set back."},
	{"89", "This platform not authorized by license."},
	{"90", "Future license file format or misspelling in license file. The file was issued for a later version of FLEXnet Licensing than this program understands."},
	{"91", "Encryption seeds are non-unique."},
	{"92", "Feature removed during lmreread, or wrong SERVER line hostid."},
	{"93", "This feature is available in a different license pool. This is a warning condition. The server has pooled one or more INCREMENT lines into a single pool, and the request was made on an INCREMENT line that has been pooled."},
	{"94", "Attempt to generate license with incompatible attributes."},
	{"95", "Network connect to THIS_HOST failed. Change this_host on the SERVER line in the license file to the actual host name."},
	{"96", "License server machine is down or not responding. See the system administrator about starting the server, or make sure that you’re referring to the right host (see LM_LICENSE_FILE environment variable)."},
	{"97", "The desired vendor daemon is down."},
	{"98", "This FEATURE line can’t be converted to decimal format."},
	{"99", "The decimal format license is typed incorrectly."},
	{"100", "Cannot remove a linger license."},
	{"101", "All licenses are reserved for others. The system administrator has reserved all the licenses for others. Reservations are made in the options file. The server must be restarted for options file changes to take effect."},
	{"102", "A FLEXid borrow error occurred."},
	{"103", "Terminal Server remote client not allowed."},
	{"104", "Cannot borrow that long."},
	{"106", "License server system out of network connections. The vendor daemon can't handle any more users. See the debug log for further information."},
	{"110", "Cannot read dongle: check dongle or driver. Either the dongle is unattached, or the necessary software driver for this dongle type is not installed."},
	{"112", "Missing dongle driver. In order to read the FLEXid hostid, the correct driver must be installed. These drivers are available from your software vendor."},
	{"114", "SIGN= keyword required, but missing from license certificate. You need to obtain a SIGN= version of this license from your vendor."},
	{"115", "Error in Public Key package."},
	{"116", "TRL not supported for this platform."},
	{"117", "BORROW failed."},
	{"118", "BORROW period expired."},
	{"119", "lmdown and lmreread must be run on license server machine."},
	{"120", "Cannot lmdown the server when licenses are borrowed."},
	{"121", "FLOAT_OK requires exactly one FLEXid hostid."},
    {"122", "Unable to delete local borrow info."},
    {"123", "Returning a borrowed license early is not supported. Contact the vendor for further details."},
    {"124", "Error returning borrowed license."},
    {"125", "A PACKAGE component must be specified."},
    {"126", "Composite hostid not initialized."},
    {"127", "A item needed for the composite hostid is missing or invalid."},
    {"128", "Error, borrowed license doesn't match any known server license."},
    {"135", "Error enabling the event log."},
    {"136", "Event logging is disabled."},
    {"137", "Error writing to the event log."},
    {"139", "Communications timeout."},
    {"140", "Bad message command."},
    {"141", "Error writing to socket. Peer has closed socket."},
    {"142", "Error, cannot generate version specific license tied to a single hostid, which is composite."},
    {"143", "Version-specific signatures are not supported for uncounted licenses."},
    {"144", "License template contains redundant signature specifiers."},
    {"145", "Bad V71_LK signature."},
    {"146", "Bad V71_SIGN signature."},
    {"147", "Bad V80_LK signature."},
    {"148", "Bad V80_SIGN signature."},
    {"149", "Bad V81_LK signature."},
    {"150", "Bad V81_SIGN signature."},
    {"151", "Bad V81_SIGN2 signature."},
    {"152", "Bad V84_LK signature."},
    {"153", "Bad V84_SIGN signature."},
    {"154", "Bad V84_SIGN2 signature."},
    {"155", "License key required but missing from the license certificate. The application requires a license key in the license certificate. You need to obtain a license key version of this certificate from your vendor."},
    {"156", "Invalid signature specified with the AUTH= keyword."},
    {"157", "Trusted storage has been compromised; repair needed. Contact your vendor for repair instructions."},
    {"158", "Trusted storage open failure. Contact your vendor for further information."},
    {"159", "Invalid fulfillment record. Contact your vendor for further information."},
    {"160", "Invalid activation request received. Contact your vendor for further information."},
    {"161", "No fulfillment exists in trusted storage which matches the request. Contact your vendor for further information."},
    {"162", "Invalid activation response received. Contact your vendor for further information."},
    {"163", "Cannot return the specified activation. Contact your vendor for further information."},
    {"164", "Return count(s) would exceed the maximum for the fulfillment. Contact your vendor for further information."},
    {"165", "No repair count left. Contact your vendor for further repair authorization."},
    {"166", "Specified operation not allowed. Contact your vendor for further information."},
    {"167", "The requested activation has been denied because the user or host is excluded from activating this entitlement by a specification in the options file."},
    {"168", "The options file contains include specifications for the entitlement, and this user or host is not included in these specifications."},
	{"500",	"Invalid server port number."},
	{"501", "Invalid value in license where an integer was expected."},
	{"502", "Invalid value supplied for count."},
	{"503", "Invalid hostid supplied in license."},
	{"504", "Invalid hostid type supplied."},
	{"505", "Bad feature line syntax."},
	{"506", "Internal FLEXnet Licensing error."},
	{"507", "Bad date format in license file."},
	{"508", "Bad SERVER line."},
	{"509", "Bad license string."},
	{"510", "Server's feature doesn't authenticate on client side."},
	{"511", "No license checked out."},
	{"512", "License already checked out."},
	{"513", "Error list returned."},
	{"514", "No certicom module available."},
	{"515", "Wrong or incomplete certicom module."},
	{"516", "SIGN or SIGN2 required in license certificate."},
	{"517", "Feature object has no license sources."},
	{"518", "An Identical license is already checked out on this license source."},
	{"519", "This license has an asynchronously queued checkout pending."},
	{"521", "Library for native hostid could not be loaded."},
	{"522", "Already connected to another vendor daemon."},
	{"523", "No such user, host, or display."},
	{"524", "Shutdown of license server system failed."},
	{"525", "Shutdown failed; already connected to license server system."},
	{"526", "Invalid license source string."},
	{"527", "Log file switch error."},
	};
        #endregion
    }
}

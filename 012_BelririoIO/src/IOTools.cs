using System;
using System.IO;
using Belririo;

using Hashtable = System.Collections.Hashtable;
using StreamReader = System.IO.StreamReader;
using NullRefEx = System.NullReferenceException;
using ArrayList = System.Collections.ArrayList;

namespace Belririo.IO {
    /// <summary>
    /// Belririo.IO.IOTools
    /// Usefull IO utils.
    /// </summary>
    public class IOTools {
        /// <summary>
        /// This class(yet) only has static methods.
        /// </summary>
        private IOTools() { }

        /// <summary>
        /// Reads a configuration file formatted like ini.
        /// </summary>
        /// <param name="strPath">Complete path to the file including the file name.</param>
        /// <returns>
        /// A Hashtable with the configuration
        /// in which the keys are the variables and the values are there assigned values.
        /// </returns>
        public static Hashtable ReadConfigFile(string strPath) {
            Hashtable aRet = new Hashtable();
            // A missing file gives an empty table, not an exception.
            if (!File.Exists(strPath)) {
                return aRet;
            }
            StreamReader oReader = File.OpenText(strPath);

            try {
                while (true) {
                    string strCurrentLine = oReader.ReadLine();
                    // null is a EOF
                    if (strCurrentLine == null) {
                        break;
                    }
                    // skip empty lines
                    if (Tools.IsEmpty(strCurrentLine)) {
                        continue;
                    }
                    // skip comments
                    if (strCurrentLine[0] == '#') {
                        continue;
                    }
                    try {
                        int nSplitIndex = -1;
                        // split index
                        if ((nSplitIndex = strCurrentLine.IndexOf('=')) == -1) continue;
                        // variable
                        string strVariable = strCurrentLine.Substring(0, nSplitIndex).Trim().ToLower();
                        // values
                        string strValue = strCurrentLine.Substring(nSplitIndex + 1).Trim();

                        // variable valid?
                        if (Tools.IsEmpty(strVariable)) continue;
                        // set N/A to empty
                        if (Tools.IsEmpty(strValue) || strValue.ToLower().Equals("n/a")) strValue = "";

                        // does this var already exists?
                        if (aRet.Contains(strVariable)) {
                            // if its a list likr paths=1, paths=2, paths=3
                            if (!(aRet[strVariable] is ArrayList)) {
                                // make it a list
                                ArrayList aNewList = new ArrayList();
                                // The first value, stored earlier as a string, moves into the list
                                // so the original order is kept.
                                aNewList.Add(aRet[strVariable]);
                                aRet[strVariable] = aNewList;
                            }
                            (aRet[strVariable] as ArrayList).Add(strValue);
                        } else {
                            // else simple add
                            aRet[strVariable] = strValue;
                        }
                    } catch (NullRefEx) { }
                }
            } catch (NullRefEx) { }
            oReader.Close();
            return aRet;
        }

    }
}

using System;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication
{
    /// <summary>
    /// Manages the collection of update transactions as found in any valid command file as described in the Common Library specification.
    /// Provides also the code necessary for parsing the file and serialization to and from xml.
    /// </summary>
    public class InstallerUpdateCommands
    {
        private XmlDocument mUpdaterXml;

        /// <summary>
        /// Creates a ctor by loading the command xml file from a stream.
        /// </summary>
        /// <param name="updateCommandFile"></param>
        public InstallerUpdateCommands(Stream updateCommandFile)
        {
            mUpdaterXml = new XmlDocument();
            mUpdaterXml.Load(updateCommandFile);
        }

        /// <summary>
        /// Creates an InstallerUpdateCommands instance by provinding a properly formatted xml string.
        /// </summary>
        /// <param name="xml"></param>
        public InstallerUpdateCommands(String xml)
        {
            mUpdaterXml = new XmlDocument();
            mUpdaterXml.LoadXml(xml);
        }

        internal string AsXmlString()
        {
            return mUpdaterXml.OuterXml;
        }

        /// <summary>Parses the flag element from the doc
        /// If no flag element or flag attribute the value is null.
        /// If present the attribute is "true" or "false".
        /// Everything but "true" is treated as being false.
        /// This is the way we force a downgrade in state.
        /// </summary>
        /// <returns>True if the flag install (release) is activated, false if not present or different from "true".</returns>
        internal bool GetReleaseFlag()
        {
            XPathNavigator xpn = mUpdaterXml.CreateNavigator();
            //The following xpath query yields the flags in the updater file.
            XPathNavigator node = xpn.SelectSingleNode(@"//flag");
            if (node == null)
                return false;
            string installValue = node.GetAttribute("install", node.GetNamespace("flag"));

            if (installValue != "true")
                return false;

            return true;
        }

        /// <summary>
        /// Retrieves the list of all transactions specified in the command file.
        /// </summary>
        /// <returns>The list of transactions.</returns>
        internal IList<UpdateTransaction> GetTransactions()
        {
            XPathNavigator xpn = mUpdaterXml.CreateNavigator();
            // The following xpath query yields the updates element
            XPathNavigator node = xpn.SelectSingleNode(@"//updates");

            XPathNodeIterator resultNodeIterator = node.SelectChildren("transaction", node.NamespaceURI);
            IList<UpdateTransaction> resultList = new List<UpdateTransaction>();

            while (resultNodeIterator.MoveNext())
            {
                resultList.Add(new UpdateTransaction(resultNodeIterator.Current.Clone()));
            }
            return resultList;
        }

        internal bool IsLocalCmdProcessingComplete()
        {
            IList<UpdateTransaction> transactions = GetTransactions();
            foreach (UpdateTransaction transaction in transactions)
            {
                if (transaction.IsUpdateForMyMachine())
                {
                    UpdateAction action = transaction.GetFirstPendingAction();
                    if (null != action)
                    {
                        // this returns false if there is any pending action for this machine
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Retrieves the version from the command xml file. This is either the version of the command file made obsolete by another command file, or the version of the update.
        /// As of today both is the same. But since later there might be a more complicated scenario we keep this version for manually being able to derive the command
        /// files to be used on a machine.
        /// </summary>
        /// <returns>
        /// Version of the update.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The whole thing is only for bullet proofing against later version being worked on on the command xml files.")]
        internal Version GetVersion()
        {
            XPathNavigator xpn = mUpdaterXml.CreateNavigator();
            // The following xpath query yields a version element as a string
            XPathNavigator node = xpn.SelectSingleNode(@"//version");
            string versionString = node.Value;

            try
            {
                return new Version(versionString);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Saves the current tree back to the command xml file again.
        /// </summary>
        /// <param name="fileName"></param>
        internal void SaveToFile(string fileName)
        {
            mUpdaterXml.Save(fileName);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Net;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;

namespace ZenlaDex.Galvonix.AutoUpdate.AutoUpdateApplication
{
    /// <summary>
    /// Represents a transaction of actions (commands) within a command file that should be executed on one machine only.
    /// An example for such an action would be "expand the update.zip and copy the install files to the C:\GALVONIX\Temp\SP3 directory".
    /// The actual commands are represented by the IActionCmd interface, the UpdateAction class provides the glue to the xml structure of the command file.
    /// </summary>
    public class UpdateTransaction
    {
        private XPathNavigator mTransactionNode;

        // ctor

        public UpdateTransaction(XPathNavigator transactionNode)
        {
            mTransactionNode = transactionNode;
        }

        /// <summary>
        /// Retrieves the list of all actions (commands) of this transaction.
        /// </summary>
        /// <returns>The list of update actions.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "It's too expensive to be represented as a property, since it builds the list on each call.")]
        public IList<UpdateAction> GetActions()
        {
            XPathNodeIterator actionIterator = mTransactionNode.SelectChildren("action", mTransactionNode.NamespaceURI);
            IList<UpdateAction> actionList = new List<UpdateAction>();

            while (actionIterator.MoveNext())
            {
                XPathNavigator node = actionIterator.Current;
                actionList.Add(new UpdateAction(node));
            }
            return actionList;
        }


        /// <summary>
        /// Retrieves the first pending action of this transaction.
        /// </summary>
        /// <returns>The first pending action of this transaction.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "It's too expensive to be represented as a property, since it builds a tmp string on each call.")]
        public UpdateAction GetFirstPendingAction()
        {
            XPathNodeIterator actionIterator = mTransactionNode.SelectChildren("action", mTransactionNode.NamespaceURI);

            while (actionIterator.MoveNext())
            {
                XPathNavigator node = actionIterator.Current;

                string pending = node.GetAttribute("pending", node.NamespaceURI);
                if (pending == "true")
                {
                    UpdateAction updateCommand = new UpdateAction(node.Clone());
                    return updateCommand;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a ',' separated list of all the elements entered in the first MachineFilter element found within this transaction's node.
        /// The machinenames can contain wild characters, e.g. "servername1, servername*,clientname12".
        /// If no MachineFilter element can be found, the returnstring will be set to "*".
        /// </summary>
        /// <returns>True if this transaction is indented to be run on the callers machine.</returns>
        public bool IsUpdateForMyMachine()
        {
            string filter = GetMachineFilterContents();
            string lowerFilter = filter.ToLower();

            // if there is the "*" filter string that's that
            if (lowerFilter.CompareTo("*") == 0) return true;

            // get your own machine's name
            string myMachineName = Dns.GetHostName();
            string myMachineNameLower = myMachineName.ToLower();

            // we have more to do now in order to match the exclude and include criterias of the filter,
            // at the entry that is our machine name as a whole, not a part of another name
            int index = IndexOfEntry(lowerFilter, myMachineNameLower, false);

            if (lowerFilter.Contains("*"))
            {
                // example machine name: test1. machine name filter: test* and NOT exclude-include test1 is the case, hence the first pattern that matches stands for me
                if (-1 == index) index = IndexOfEntry(lowerFilter, myMachineNameLower, true);
                if (-1 == index) return false;
            }
            else
            {
                // filter is not empty, so if it doesn't contain our machine name we can abort
                if (-1 == index) return false;
            }

            // if we're the first in the list, we're fine
            if (index == 0) return true;

            // if we are explicitly excluded, do not continue and return false
            if (lowerFilter.Substring(index - 1, 1).CompareTo("^") == 0) return false;

            int indexOfBracket;
            bool isIncludedBetweenBrackets = IsHostNameIncludedBetweenBrackets(index, lowerFilter, out indexOfBracket);

            // if we are NOT included between brackets we can finally return true
            if (!isIncludedBetweenBrackets) return true;

            // check if the opening bracket is immediately preceded by an excluding circumflex
            if (indexOfBracket == 0) return true;
            if (lowerFilter.Substring(indexOfBracket - 1, 1).CompareTo("^") == 0) return false;

            return true;
        }

        /// <summary>
        /// Finds the first entry of the filter that is the host name, or with wildcards a pattern such as "test*" that matches it.
        /// </summary>
        /// <returns>The entry's index in the filter, -1 if there is none.</returns>
        private static int IndexOfEntry(string filter, string hostName, bool wildcards)
        {
            foreach (Match entry in Regex.Matches(filter, @"[^\s,\^\[\]]+"))
            {
                if (entry.Value == hostName ||
                    (wildcards && Regex.IsMatch(hostName, "^" + Regex.Escape(entry.Value).Replace(@"\*", ".*") + "$")))
                    return entry.Index;
            }
            return -1;
        }

        private bool IsHostNameIncludedBetweenBrackets(int index, string filter, out int indexOfBracket)
        {
            indexOfBracket = -1;

            int localStartPosition = 0;
            while (localStartPosition < filter.Length)
            {
                // check if we are an excluded machine being mentioned between two brackets
                string temp = filter.Substring(localStartPosition);
                int bracketLeft = temp.IndexOf("[");
                if (-1 == bracketLeft)
                    return false;
                bracketLeft += localStartPosition;

                int bracketRight = temp.IndexOf("]");
                if (-1 == bracketRight)
                    return false;
                bracketRight += localStartPosition;

                if (index < bracketLeft)
                    return false;

                if ((index < bracketRight) && (index > bracketLeft))
                {
                    indexOfBracket = bracketLeft;
                    return true;
                }
                localStartPosition = bracketRight + 1;
            }
            return false;
        }

        private string GetMachineFilterContents()
        {
            string filter = "*";
            XPathNavigator filterNode = mTransactionNode.SelectSingleNode("machinefilter");
            if (null == filterNode)
            {
                return filter;
            }
            filter = filterNode.Value;
            return filter;
        }
    }
}

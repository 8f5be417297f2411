/*
 * Signs in to the source mailbox over IMAP with the MailBee Imap class. Depending on
 * Constants.selectedSource it tries one to three hosts in a fixed order and stops at the first
 * login that succeeds. There are two overloads with the same host order and the same log tags. The
 * parameterless one keeps the Imap object in the shared Constants.objMailBee and writes out every
 * attempt in full; the ref overload hands the object to its caller and runs TryImapLogin over
 * arrays of host selectors. Both read port, host, address and password from Constants, set
 * Constants.sourceLoginFlag, and return 0 on success or 1 on failure.
 */
using System;

using AppKit;

using MailBee.ImapMail;

namespace IxvaNex
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Source labels that get the derived three-host sequence: the given host, the host without
        /// a leading "mail.", then the domain of the address. The ref overload matches
        /// selectedSource against this array with Array.IndexOf, which uses exact, case-sensitive
        /// string equality. The parameterless overload compares against the same thirteen labels
        /// one by one in its own condition, so a label added here must also be added there for both
        /// overloads to behave alike.
        /// </summary>
        static readonly string[] genericImapSources =
        {
            "EarthLink",
            "BlueHost",
            "HostGator",
            "HostMonster",
            "DreamHost",
            "SiteGround",
            "IceWarp Cloud",
            "Roundcube Webmail",
            "SquirrelMail Webmail",
            "Zimbra Cloud",
            "Axigen",
            "SmarterMail",
            "Network Solutions"
        };

        /// <summary>
        /// Tries the hosts for the selected source in order on one Imap object kept in
        /// Constants.objMailBee, leaving it connected and logged in when it returns 0. A refused
        /// login disconnects before the next host is tried, and a thrown exception is logged under
        /// that attempt's own tag. Returns 0 on the first successful login and 1 when every host
        /// fails or an exception reaches the outer catch.
        /// </summary>
        public int Tab1NextThread_LoginForLib1()
        {
            try
            {
                int port = 993;
                // The port comes only from Constants.sourcePort. int.Parse throws on null, empty,
                // non-numeric or out-of-range text; that lands in the outer catch, which returns 1
                // without touching sourceLoginFlag.
                port = int.Parse(Constants.sourcePort);
                // abort carries one attempt's outcome to the next block: true means that host
                // failed and the following host should be tried. It starts false, and every path
                // that does not return sets it true.
                bool abort = false;
                // The four named branches and the generic branch each replace this object at their
                // start; only the final else branch connects with this instance.
                Constants.objMailBee = new Imap();
                // Labels are compared exactly and case-sensitively; a null or unlisted label
                // matches none of the branches and reaches the final else, which tries sourceHost
                // once.
                if (Constants.selectedSource == "Amazon Workmail")
                {
                    try
                    {
                        Constants.objMailBee = new Imap();
                        // Every branch first tries the host the user gave. When Connect returns
                        // false, this path only sets abort; Disconnect is called only after a
                        // refused login or in the catch blocks when IsConnected is true.
                        if (Constants.objMailBee.Connect(Constants.sourceHost, port))
                        {
                            if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                            {
                                // Success sets the shared flag and returns at once, so no later
                                // host is tried and objMailBee stays connected and logged in.
                                Constants.sourceLoginFlag = true;
                                return 0;
                            }
                            else
                            {
                                // A refused login leaves the connection open, so it is closed here
                                // before the next block calls Connect on the same object.
                                Constants.objMailBee.Disconnect();
                                abort = true;
                            }
                        }
                        else
                        {
                            abort = true;
                        }
                    }
                    catch (Exception exp)
                    {
                        // The tag after " in VC." is different for each branch and attempt, and
                        // the ref overload passes the same tags to TryImapLogin. A log line
                        // therefore points to the same branch and host whichever overload ran.
                        string errMsg = string.Format("{0} exception caught", exp);
                        Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL101001");
                        // A login that threw leaves the connection open, so it is closed before the
                        // next host's Connect.
                        if (Constants.objMailBee.IsConnected)
                            Constants.objMailBee.Disconnect();
                        abort = true;
                    }
                    if (abort)
                    {
                        try
                        {
                            // Reset so that abort reports only this attempt; the third block runs
                            // only if this one sets it true again.
                            abort = false;
                            // The second attempt replaces sourceHost with a fixed host name on the
                            // same port, reusing the object from the first attempt.
                            if (Constants.objMailBee.Connect("imap.mail.us-west-2.awsapps.com", port))
                            {
                                if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                                {
                                    Constants.sourceLoginFlag = true;
                                    return 0;
                                }
                                else
                                {
                                    Constants.objMailBee.Disconnect();
                                    abort = true;
                                }
                            }
                            else
                            {
                                abort = true;
                            }
                        }
                        catch (Exception exp)
                        {
                            string errMsg = string.Format("{0} exception caught", exp);
                            Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL101002");
                            if (Constants.objMailBee.IsConnected)
                                Constants.objMailBee.Disconnect();
                            abort = true;
                        }
                    }
                    if (abort)
                    {
                        try
                        {
                            abort = false;
                            // This is the third and last host for this branch. If it fails,
                            // control leaves the branch and reaches the shared failure return near
                            // the end of the method.
                            if (Constants.objMailBee.Connect("imap.mail.us-west-1.awsapps.com", port))
                            {
                                if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                                {
                                    Constants.sourceLoginFlag = true;
                                    return 0;
                                }
                                else
                                {
                                    Constants.objMailBee.Disconnect();
                                    abort = true;
                                }
                            }
                            else
                            {
                                abort = true;
                            }
                        }
                        catch (Exception exp)
                        {
                            string errMsg = string.Format("{0} exception caught", exp);
                            Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL101003");
                            // The exception is only logged; abort is not read again after this
                            // block, so the method goes on to the failure return.
                            abort = true;
                        }
                    }
                }
                else if (Constants.selectedSource == "GoDaddy")
                {
                    try
                    {
                        // This branch follows the same three-step pattern as the one above:
                        // sourceHost first, then two fixed host names tried in order.
                        Constants.objMailBee = new Imap();
                        if (Constants.objMailBee.Connect(Constants.sourceHost, port))
                        {                            
                            if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                            {
                                Constants.sourceLoginFlag = true;
                                return 0;
                            }
                            else
                            {
                                Constants.objMailBee.Disconnect();
                                abort = true;
                            }
                        }
                        else
                        {
                            abort = true;
                        }
                    }
                    catch (Exception exp)
                    {
                        string errMsg = string.Format("{0} exception caught", exp);
                        Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL101004");
                        if (Constants.objMailBee.IsConnected)
                            Constants.objMailBee.Disconnect();
                        abort = true;
                    }
                    if (abort)
                    {
                        try
                        {
                            abort = false;
                            // The second host is fixed and independent of anything the user
                            // entered, so only the port comes from Constants.
                            if (Constants.objMailBee.Connect("imap.europe.secureserver.net", port))
                            {
                                if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                                {
                                    Constants.sourceLoginFlag = true;
                                    return 0;
                                }
                                else
                                {
                                    Constants.objMailBee.Disconnect();
                                    abort = true;
                                }
                            }
                            else
                            {
                                abort = true;
                            }
                        }
                        catch (Exception exp)
                        {
                            string errMsg = string.Format("{0} exception caught", exp);
                            Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL101005");
                            if (Constants.objMailBee.IsConnected)
                                Constants.objMailBee.Disconnect();
                            abort = true;
                        }
                    }
                    if (abort)
                    {
                        try
                        {
                            abort = false;
                            // This is the last fixed host for this branch; after it the method
                            // falls through to return 1.
                            if (Constants.objMailBee.Connect("imap.asia.secureserver.net", port))
                            {
                                if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                                {
                                    Constants.sourceLoginFlag = true;
                                    return 0;
                                }
                                else
                                {
                                    Constants.objMailBee.Disconnect();
                                    abort = true;
                                }
                            }
                            else
                            {
                                abort = true;
                            }
                        }
                        catch (Exception exp)
                        {
                            string errMsg = string.Format("{0} exception caught", exp);
                            Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL101006");
                            abort = true;
                        }
                    }
                }
                else if (Constants.selectedSource == "Horde Webmail")
                {
                    try
                    {
                        // This branch and the generic one below derive their fallback hosts from
                        // sourceHost and sourceEmail instead of using fixed names, so all three
                        // attempts depend on user input.
                        Constants.objMailBee = new Imap();
                        if (Constants.objMailBee.Connect(Constants.sourceHost, port))
                        {
                            if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                            {
                                Constants.sourceLoginFlag = true;
                                return 0;
                            }
                            else
                            {
                                Constants.objMailBee.Disconnect();
                                abort = true;
                            }
                        }
                        else
                        {
                            abort = true;
                        }
                    }
                    catch (Exception exp)
                    {
                        string errMsg = string.Format("{0} exception caught", exp);
                        Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL101007");
                        if (Constants.objMailBee.IsConnected)
                            Constants.objMailBee.Disconnect();
                        abort = true;
                    }
                    if (abort)
                    {
                        try
                        {
                            abort = false;
                            // Working on a local copy leaves Constants.sourceHost as entered, so
                            // the next attempt, or a later call, still starts from the original
                            // value.
                            string newHost = Constants.sourceHost;
                            // Removes a leading "mail." from the host, as in hostWithoutMailPrefix:
                            // "mail.example.com" becomes "example.com".
                            newHost = newHost.StartsWith("mail.") ? newHost.Substring(5) : newHost;
                            // When sourceHost has no "mail." prefix, this attempt connects to the
                            // same host as the first one again.
                            if (Constants.objMailBee.Connect(newHost, port))
                            {
                                if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                                {
                                    Constants.sourceLoginFlag = true;
                                    return 0;
                                }
                                else
                                {
                                    Constants.objMailBee.Disconnect();
                                    abort = true;
                                }
                            }
                            else
                            {
                                abort = true;
                            }
                        }
                        catch (Exception exp)
                        {
                            string errMsg = string.Format("{0} exception caught", exp);
                            Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL101008");
                            if (Constants.objMailBee.IsConnected)
                                Constants.objMailBee.Disconnect();
                            abort = true;
                        }
                    }
                    if (abort)
                    {
                        try
                        {
                            abort = false;
                            // Starting from sourceHost means an address without "@" falls back to
                            // the given host and repeats the first attempt.
                            string newHost = Constants.sourceHost;
                            int domainIndex = Constants.sourceEmail.IndexOf("@");
                            if (domainIndex != -1)
                            {
                                newHost = Constants.sourceEmail.Substring(domainIndex + 1);
                            }
                            if (Constants.objMailBee.Connect(newHost, port))
                            {
                                if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                                {
                                    Constants.sourceLoginFlag = true;
                                    return 0;
                                }
                                else
                                {
                                    Constants.objMailBee.Disconnect();
                                    abort = true;
                                }
                            }
                            else
                            {
                                abort = true;
                            }
                        }
                        catch (Exception exp)
                        {
                            string errMsg = string.Format("{0} exception caught", exp);
                            Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL101009");
                            // Only logged; after this last attempt the branch ends and the method
                            // returns 1.
                            abort = true;
                        }
                    }
                }
                else if (Constants.selectedSource == "IBM Verse")
                {
                    try
                    {
                        // This named branch tries sourceHost and then two fixed host names, the
                        // same shape as the first two named branches.
                        Constants.objMailBee = new Imap();
                        if (Constants.objMailBee.Connect(Constants.sourceHost, port))
                        {
                            if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                            {
                                Constants.sourceLoginFlag = true;
                                return 0;
                            }
                            else
                            {
                                Constants.objMailBee.Disconnect();
                                abort = true;
                            }
                        }
                        else
                        {
                            abort = true;
                        }
                    }
                    catch (Exception exp)
                    {
                        string errMsg = string.Format("{0} exception caught", exp);
                        Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL101010");
                        if (Constants.objMailBee.IsConnected)
                            Constants.objMailBee.Disconnect();
                        abort = true;
                    }
                    if (abort)
                    {
                        try
                        {
                            abort = false;
                            // Second host for this branch, on the same port and the same object
                            // the first attempt used.
                            if (Constants.objMailBee.Connect("imap.notes.ap.collabserv.com", port))
                            {
                                if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                                {
                                    Constants.sourceLoginFlag = true;
                                    return 0;
                                }
                                else
                                {
                                    Constants.objMailBee.Disconnect();
                                    abort = true;
                                }
                            }
                            else
                            {
                                abort = true;
                            }
                        }
                        catch (Exception exp)
                        {
                            string errMsg = string.Format("{0} exception caught", exp);
                            Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL1010011");
                            if (Constants.objMailBee.IsConnected)
                                Constants.objMailBee.Disconnect();
                            abort = true;
                        }
                    }
                    if (abort)
                    {
                        try
                        {
                            abort = false;
                            // Last fixed host; a failure here ends the branch and leads to the
                            // failure return.
                            if (Constants.objMailBee.Connect("imap.notes.ce.collabserv.com", port))
                            {
                                if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                                {
                                    Constants.sourceLoginFlag = true;
                                    return 0;
                                }
                                else
                                {
                                    Constants.objMailBee.Disconnect();
                                    abort = true;
                                }
                            }
                            else
                            {
                                abort = true;
                            }
                        }
                        catch (Exception exp)
                        {
                            string errMsg = string.Format("{0} exception caught", exp);
                            Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL1010012");
                            abort = true;
                        }
                    }
                }
                else if (Constants.selectedSource == "EarthLink"
                    || Constants.selectedSource == "BlueHost"
                    || Constants.selectedSource == "HostGator"
                    || Constants.selectedSource == "HostMonster"
                    || Constants.selectedSource == "DreamHost"
                    || Constants.selectedSource == "SiteGround" 
                    || Constants.selectedSource == "IceWarp Cloud"
                    || Constants.selectedSource == "Roundcube Webmail"
                    || Constants.selectedSource == "SquirrelMail Webmail"
                    || Constants.selectedSource == "Zimbra Cloud"
                    || Constants.selectedSource == "Axigen"
                    || Constants.selectedSource == "SmarterMail"
                    || Constants.selectedSource == "Network Solutions")
                {
                    try
                    {
                        // Generic branch for the thirteen labels also listed in
                        // genericImapSources. It tries the same derived hosts as the branch above:
                        // sourceHost, then sourceHost without a leading "mail.", then the domain
                        // of the address.
                        Constants.objMailBee = new Imap();
                        if (Constants.objMailBee.Connect(Constants.sourceHost, port))
                        {
                            if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                            {
                                Constants.sourceLoginFlag = true;
                                return 0;
                            }
                            else
                            {
                                Constants.objMailBee.Disconnect();
                                abort = true;
                            }
                        }
                        else
                        {
                            abort = true;
                        }
                    }
                    catch (Exception exp)
                    {
                        string errMsg = string.Format("{0} exception caught", exp);
                        Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL1010013");
                        if (Constants.objMailBee.IsConnected)
                            Constants.objMailBee.Disconnect();
                        abort = true;
                    }
                    if (abort)
                    {
                        try
                        {
                            abort = false;
                            string newSourceHost = Constants.sourceHost;
                            // StartsWith and Substring(5) drop exactly the five characters of the
                            // prefix; a host that is just "mail." becomes an empty string.
                            newSourceHost = newSourceHost.StartsWith("mail.") ? newSourceHost.Substring(5) : newSourceHost;
                            if (Constants.objMailBee.Connect(newSourceHost, port))
                            {
                                if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                                {
                                    Constants.sourceLoginFlag = true;
                                    return 0;
                                }
                                else
                                {
                                    Constants.objMailBee.Disconnect();
                                    abort = true;
                                }
                            }
                            else
                            {
                                abort = true;
                            }
                        }
                        catch (Exception exp)
                        {
                            string errMsg = string.Format("{0} exception caught", exp);
                            Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL1010014");
                            if (Constants.objMailBee.IsConnected)
                                Constants.objMailBee.Disconnect();
                            abort = true;
                        }
                    }
                    if (abort)
                    {
                        try
                        {
                            abort = false;
                            string newSourceHost = Constants.sourceHost;
                            int domainIndex = Constants.sourceEmail.IndexOf("@");
                            if (domainIndex != -1)
                            {
                                newSourceHost = Constants.sourceEmail.Substring(domainIndex + 1);
                            }
                            if (Constants.objMailBee.Connect(newSourceHost, port))
                            {
                                if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                                {
                                    Constants.sourceLoginFlag = true;
                                    return 0;
                                }
                                else
                                {
                                    Constants.objMailBee.Disconnect();
                                    abort = true;
                                }
                            }
                            else
                            {
                                abort = true;
                            }
                        }
                        catch (Exception exp)
                        {
                            string errMsg = string.Format("{0} exception caught", exp);
                            Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL101015");
                            // After this last attempt, leaving the branch leads straight to the
                            // failure return.
                            abort = true;
                        }
                    }
                }
                else
                {
                    try
                    {
                        // Unlisted or null source: a single attempt on sourceHost with the Imap
                        // object created at the top of the method.
                        abort = false;
                        if (Constants.objMailBee.Connect(Constants.sourceHost, port))
                        {
                            if (Constants.objMailBee.Login(Constants.sourceEmail, Constants.sourcePass))
                            {
                                Constants.sourceLoginFlag = true;
                                return 0;
                            }
                            else
                            {
                                Constants.objMailBee.Disconnect();
                                abort = true;
                            }
                        }
                        else
                        {
                            abort = true;
                        }
                    }
                    catch (Exception exp)
                    {
                        string errMsg = string.Format("{0} exception caught", exp);
                        // Unlike the branches above, this block tries no further host, so an
                        // exception here is logged and control goes on to return 1.
                        Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL10016");
                    }
                }
                // Reached only when every attempt of the chosen branch failed without returning.
                // Clearing the shared flag makes it reflect this call even if an earlier call had
                // set it true.
                Constants.sourceLoginFlag = false;
                return 1;
            }
            catch (Exception e)
            {
                // The outer catch handles anything thrown outside the per-attempt try blocks, such
                // as the port parse or creating the Imap object. It writes to the console and the
                // error log and returns 1 without changing sourceLoginFlag.
                Console.WriteLine(e);
                string errMsg = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL10019");
                return 1;
            }
        }

        /// <summary>
        /// Runs the same login sequence as the parameterless overload, but hands the Imap object
        /// back through imap instead of Constants.objMailBee. The caller gets the object used
        /// for the last attempt whether or not it logged in. Returns 0 on the first successful
        /// login and 1 otherwise. TryImapLogin sets sourceLoginFlag true on success; it is set
        /// false only after every host fails.
        /// </summary>
        public int Tab1NextThread_LoginForLib1(ref Imap imap)
        {
            try
            {
                int port = 993;
                // If the parse throws, the outer catch returns 1 before the next line runs, so the
                // caller's imap variable keeps whatever object it held before the call.
                port = int.Parse(Constants.sourcePort);
                // The caller's variable is replaced before any branch runs. The four named
                // branches and the generic branch replace it once more, so the caller always
                // receives the object actually used for the attempts.
                imap = new Imap();

                // Hosts are lambdas, not strings, so each one is computed only when its attempt
                // runs, from the values in Constants at that moment. If an earlier login succeeds,
                // later hosts are never built.
                Func<string> givenHost = () => Constants.sourceHost;
                // Only a leading "mail." is dropped: "mail.example.com" becomes "example.com", and
                // "webmail.example.com" stays as it is.
                Func<string> hostWithoutMailPrefix = () => Constants.sourceHost.StartsWith("mail.") ? Constants.sourceHost.Substring(5) : Constants.sourceHost;
                Func<string> hostFromEmail = () =>
                {
                    string newHost = Constants.sourceHost;
                    int domainIndex = Constants.sourceEmail.IndexOf("@");
                    if (domainIndex != -1)
                    {
                        newHost = Constants.sourceEmail.Substring(domainIndex + 1);
                    }
                    return newHost;
                };

                // hosts and errorCodes are parallel arrays: errorCodes[i] tags failures of
                // hosts[i]. Each branch must give both arrays the same length, or the loop indexes
                // past errorCodes and the exception goes to the outer catch.
                Func<string>[] hosts;
                string[] errorCodes;
                // The label is read once, so the branch is chosen from its value at this point
                // even if selectedSource changes while the loop runs.
                string source = Constants.selectedSource;
                if (source == "Amazon Workmail")
                {
                    imap = new Imap();
                    // Two fixed fallback hosts follow the given host, with the same order and tags
                    // as the matching branch of the parameterless overload.
                    hosts = new Func<string>[] { givenHost, () => "imap.mail.us-west-2.awsapps.com", () => "imap.mail.us-west-1.awsapps.com" };
                    errorCodes = new[] { "T1NT_LFL101001", "T1NT_LFL101002", "T1NT_LFL101003" };
                }
                else if (source == "GoDaddy")
                {
                    imap = new Imap();
                    hosts = new Func<string>[] { givenHost, () => "imap.europe.secureserver.net", () => "imap.asia.secureserver.net" };
                    errorCodes = new[] { "T1NT_LFL101004", "T1NT_LFL101005", "T1NT_LFL101006" };
                }
                else if (source == "Horde Webmail")
                {
                    imap = new Imap();
                    // Derived fallbacks: the same host without "mail.", then the address's domain.
                    // Both are computed only if the earlier attempts fail.
                    hosts = new Func<string>[] { givenHost, hostWithoutMailPrefix, hostFromEmail };
                    errorCodes = new[] { "T1NT_LFL101007", "T1NT_LFL101008", "T1NT_LFL101009" };
                }
                else if (source == "IBM Verse")
                {
                    imap = new Imap();
                    hosts = new Func<string>[] { givenHost, () => "imap.notes.ap.collabserv.com", () => "imap.notes.ce.collabserv.com" };
                    errorCodes = new[] { "T1NT_LFL101010", "T1NT_LFL1010011", "T1NT_LFL1010012" };
                }
                else if (Array.IndexOf(genericImapSources, source) >= 0)
                {
                    // Any of the thirteen labels in genericImapSources takes the derived-host
                    // sequence. A null source is found nowhere in the array, gets -1, and falls to
                    // the else branch.
                    imap = new Imap();
                    hosts = new Func<string>[] { givenHost, hostWithoutMailPrefix, hostFromEmail };
                    errorCodes = new[] { "T1NT_LFL1010013", "T1NT_LFL1010014", "T1NT_LFL101015" };
                }
                else
                {
                    // Unlisted source: one attempt on sourceHost, using the Imap object created at
                    // the top rather than a fresh one.
                    hosts = new Func<string>[] { givenHost };
                    errorCodes = new[] { "T1NT_LFL10016" };
                }

                // The loop stops at the first success. TryImapLogin has already disconnected after
                // a refused login or a thrown exception, so each later Connect reuses the same
                // object.
                for (int attempt = 0; attempt < hosts.Length; attempt++)
                {
                    // Success returns 0 with imap connected and logged in; TryImapLogin has
                    // already set sourceLoginFlag.
                    if (TryImapLogin(imap, hosts[attempt], port, errorCodes[attempt]))
                    {
                        return 0;
                    }
                }
                // Every host failed. The flag is cleared, and the caller's variable still holds
                // the object used for the last attempt.
                Constants.sourceLoginFlag = false;
                return 1;
            }
            catch (Exception e)
            {
                // Same handling and same log tag as the other overload's outer catch, so these log
                // lines do not say which overload ran.
                Console.WriteLine(e);
                string errMsg = string.Format("{0} exception caught", e);
                Log.WriteErrorLog(" " + errMsg + " in VC.T1NT_LFL10019");
                return 1;
            }
        }

        /// <summary>
        /// Makes one attempt on the given object: build the host, connect, then log in with the
        /// address and password from Constants. Connect returning false gives false with no
        /// Disconnect, while a refused login disconnects first. Exceptions do not escape; they are
        /// logged under errorCode and reported as false, so the caller's loop simply moves on to
        /// the next host.
        /// </summary>
        bool TryImapLogin(Imap imap, Func<string> hostSelector, int port, string errorCode)
        {
            try
            {
                // hostSelector runs inside the try block, so an exception while deriving the host,
                // for example from a null sourceHost, is logged under this attempt's code.
                if (!imap.Connect(hostSelector(), port))
                {
                    return false;
                }
                if (imap.Login(Constants.sourceEmail, Constants.sourcePass))
                {
                    Constants.sourceLoginFlag = true;
                    return true;
                }
                // Closing after a refused login lets the loop use the same object for the next
                // host's Connect.
                imap.Disconnect();
                return false;
            }
            catch (Exception exp)
            {
                string errMsg = string.Format("{0} exception caught", exp);
                // errorCode is appended after "VC." so the result matches the tags the
                // parameterless overload writes from its catch blocks.
                Log.WriteErrorLog(" " + errMsg + " in VC." + errorCode);
                // A login that threw leaves the connection open, so it is closed before the next
                // host's Connect on the same object.
                if (imap.IsConnected)
                    imap.Disconnect();
                // Returning false instead of rethrowing keeps one failing host from ending the
                // whole sequence.
                return false;
            }
        }
    }
}

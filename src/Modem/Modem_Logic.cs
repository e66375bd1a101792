/*
 * Emulates a modem's AT-command interface for a socket session. Process first requires the
 * password, counting failures in the StateObject. After login it counts commands against
 * max_talk_count and forces a new login once that count is reached. Lines starting with "AT" in
 * either case are split by get_cmd into a command name and by get_param into an uppercased
 * parameter list. The character after "AT" picks the "+" table, the "^" table or the plain "AT"
 * check. Known commands with an accepted parameter shape get a canned reply; most others get
 * "ERROR", and non-AT input gets none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Nec_Boss
{
    public static class ModemLogic
    {
        /// <summary>
        /// Number of commands one login may send. Once talk_count reaches it, that command is not
        /// answered and a new login is required.
        /// </summary>
        public static int max_talk_count = 1000;
        public static string password = "<password>";
        /// <summary>
        /// Greedy pattern, so the group captures everything after the last "=". For example,
        /// "AT+CMGR=0,2" yields "0,2".
        /// </summary>
        public static Regex regex_param = new Regex(".*=(.*)");

        /// <summary>
        /// Decodes only the received bytes and strips every non-printable character, including CR
        /// and LF. It then needs a case-sensitive, culture-aware comparison with password to return
        /// zero.
        /// </summary>
        public static bool CheckPwd(StateObject state, int len)
        {
            string data = ASCIIEncoding.ASCII.GetString(state.buffer, 0, len);
            TrimNonAscii(ref data);
            return (String.Compare(password, data) == 0);
        }

        /// <summary>
        /// Removes every character outside space through tilde, so control characters such as CR,
        /// LF and NUL vanish; "AT\r\n" becomes "AT". A new Regex is built on each call.
        /// </summary>
        public static void TrimNonAscii(ref string value)
        {
            string pattern = "[^ -~]*";
            Regex rx = new Regex(pattern);
            value = rx.Replace(value, "");
        }


        /// <summary>
        /// The name starts after the first occurrence of the character at index 2 and ends at the
        /// first "=", "?", CR or LF. For example, "AT+CMGR=0,2\r" gives "CMGR" and "AT^CPBR?" gives
        /// "CPBR". Each byte is widened to a char, and the scan covers the whole buffer, not just
        /// the received length.
        /// </summary>
        public static String get_cmd(ref byte[] buff)
        {
            char simv = (char)buff[2];  //AT+xxx
            String res = "";
            bool IsStart = false;
            foreach(char ch in buff)
            {
                //'=', '?' '<cr>' '<lf>'
                if (((ch == '=') || (ch == '?') || (ch == 10) || (ch == 13))) break;
                if (IsStart) res += ch.ToString();
                if (ch == simv) IsStart = true;
            }
            return res;
        }

        /// <summary>
        /// Parameters are the comma-separated text after the last "=", uppercased. A line with no
        /// "=" that ends in "?" gets the single marker "-=?=-". So "AT+CREG?" gives ["-=?=-"],
        /// "AT+CREG=?" gives ["?"], and "AT+CPAS" gives an empty list.
        /// </summary>
        public static List<string> get_param(ref byte[] buff, int len)
        {
            string data = ASCIIEncoding.ASCII.GetString(buff, 0, len);
            TrimNonAscii(ref data);
            data = data.Split('\r')[0];
            List<string> list = new List<string>();

            Match m = regex_param.Match(data);
            // An empty capture, as in "AT+CPAS=", still yields one empty-string parameter, because
            // splitting an empty string returns one element.
            if (m.Length > 0)
            {
                string[] splitValues = m.Groups[1].Value.Split(',');
                foreach (var item in splitValues)
                {
                    list.Add(item.ToUpper());
                }
            }
            // A full-width question mark as the last character is accepted as well.
            if ((list.Count == 0) && ((data.EndsWith("?")) || (data.EndsWith("？"))))
            {
                list.Add("-=?=-");
            }

            return list;
        }

        
        /// <summary>
        /// Returns false only when the login limit is exceeded. Every other path returns true,
        /// whether or not a reply was sent.
        /// </summary>
        public static bool Process(StateObject state, int rcv_len)
        {
            
            string rcv_data = "";
            // The raw text is decoded only when file logging is on, so an empty rcv_data means
            // nothing is logged.
            if (Program.IsLogF)
            {
                rcv_data = ASCIIEncoding.ASCII.GetString(state.buffer, 0, rcv_len);
            }
            if (rcv_data!="") Program.AddLogF(state.myIP + ": " + rcv_data);

            // Until login succeeds, every buffer is treated as a password attempt and no AT
            // command is parsed.
            if (state.IsLogin == false)
            {
                if (CheckPwd(state, rcv_len))
                {
                    state.IsLogin = true;
                    AsynchronousSocketListener.Send(state.workSocket, "Login OK\nFind some secret info on this device. The flag consists of 2 parts\n");
                    return true;
                }
                else
                {
                    AsynchronousSocketListener.Send(state.workSocket, "Access denied\nEnter password: ");
                    // The first five failures return true. The sixth makes LoginCount 6, which
                    // exceeds 5, so the extra message is sent and false is returned.
                    state.LoginCount++;
                    if (state.LoginCount > 5)
                    {
                        AsynchronousSocketListener.Send(state.workSocket, "To many logins. Try again later\n");
                        return false;
                    }
                    return true;
                }
            }
            else
            {
                // Commands are counted only after login. When the count reaches max_talk_count,
                // the login is dropped and the next buffer is again taken as a password.
                state.talk_count++;
                if (state.talk_count >= max_talk_count)
                {
                    state.IsLogin = false;
                    AsynchronousSocketListener.Send(state.workSocket, "Too many attempts\nEnter password: ");
                    return true;
                }
            }
            // Anything not starting with "AT", in either case, is ignored without a reply.
            if ((state.buffer[0] != 'a') && (state.buffer[0] != 'A'))
            {
                return true;
            }
            if ((state.buffer[1] != 't') && (state.buffer[1] != 'T'))
            {
                return true;
            }
            // Both are parsed before the command family is known. A bare "AT\r\n" yields an empty
            // name, which the default case never uses.
            String cmd = get_cmd(ref state.buffer);
            List<string> param = get_param(ref state.buffer, rcv_len);
            // Index 2 is the character right after "AT". "+" and "^" select the extended tables;
            // anything else, such as CR for a bare "AT", goes to the plain check.
            switch ((char)state.buffer[2])
            {
                case '+':
                    // Most commands accept one parameter shape: "-=?=-" for a read such as
                    // "AT+CREG?", "?" for a test such as "AT+CLVL=?", or an empty list for a bare
                    // command. Any other shape falls through to "ERROR".
                    switch (cmd.ToUpper())
                    {
                        case "CSMC":
                            if ((param.Count == 1) && (param.Contains("-=?=-")))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CSMS: ,0,0,0\nOK\n");
                                return true;
                            }
                            break;
                        case "CREG":
                            if ((param.Count == 1) && (param.Contains("-=?=-")))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CREG: 1,1\nOK\n");
                                return true;
                            }
                            break;
                        case "CUSD":
                            if ((param.Count == 1) && (param.Contains("-=?=-")))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CUSD: 0\nOK\n");
                                return true;
                            }
                            break;
                        case "CGCLASS":
                            if ((param.Count == 1) && (param.Contains("-=?=-")))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CGCLASS: \"B\"\nOK\n");
                                return true;
                            }
                            break;
                        case "CSCS":
                            if ((param.Count == 1) && (param.Contains("-=?=-")))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CSCS: \"IRA\"\nOK\n");
                                return true;
                            }
                            break;
                        case "CCLK":
                            if ((param.Count == 1) && (param.Contains("-=?=-")))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CCLK: 1980/01/12,02:19:22\nOK\n");
                                return true;
                            }
                            break;
                        case "CPAS":
                            // Bare-command queries such as this one reply only with no parameters.
                            // "AT+CPAS?" carries the marker and so gets "ERROR".
                            if (param.Count == 0)
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CPAS: 0\nOK\n");
                                return true;
                            }
                            break;
                        case "CFUN":
                            if ((param.Count == 1) && (param.Contains("-=?=-")))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CFUN: 1\nOK\n");
                                return true;
                            }
                            break;
                        case "CBC":
                            if (param.Count == 0)
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CBC: 2,0\nOK\n");
                                return true;
                            }
                            break;
                        case "GCAP":
                            if (param.Count == 0)
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+GCAP: +CGSM,+FCLASS,+DS\nOK\n");
                                return true;
                            }
                            break;
                        case "CSQ":
                            if (param.Count == 0)
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "26.99\nOK\n");
                                return true;
                            }
                            break;
                        case "GMR":
                            if (param.Count == 0)
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "11.608.12.00.143\nOK\n");
                                return true;
                            }
                            break;
                        case "GMI":
                            if (param.Count == 0)
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "huawei\nOK\n");
                                return true;
                            }
                            break;
                        case "CGMM":
                            if (param.Count == 0)
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "E1550\nOK\n");
                                return true;
                            }
                            break;
                        case "CPIN":
                            // CPIN answers only the "=?" form; "AT+CPIN?" gives "-=?=-" and so
                            // gets "ERROR".
                            if (param.Contains("?"))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CPIN READY\nOK\n");
                                return true;
                            }
                            break;
                        case "CLVL":
                            // "AT+CLVL?" reports the current level and "AT+CLVL=?" reports the
                            // range.
                            if (param.Contains("-=?=-"))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CLVL: 4\nOK\n");
                                return true;
                            }
                            else if (param.Contains("?"))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CLVL: (0-5)\nOK\n");
                                return true;
                            }
                            break;
                        case "CPMS":
                            // "AT+CPMS?" gets the full storage report. A list containing the
                            // quoted "SM" gets the short one, and because parameters are
                            // uppercased, a lowercase "sm" matches too.
                            if (param.Contains("-=?=-"))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CPMS: \"SM\",2,15,\"SM\",2,15,\"SM\",2,15\nOK\n");
                                return true;
                            }
                            else if (param.Contains("\"SM\""))//SIM storage                           
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "CPMS: 2,15\nOK\n");
                                return true;
                            }
                            break;
                        case "CMGD":
                            if (param.Contains("?"))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CMGD: (0),(0-4)\nOK\n");
                                return true;
                            }
                            break;
                        case "CIMI":
                            if (param.Count == 0)
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "250026595871835\nOK\n");
                                return true;
                            }
                            break;
                        case "CMGL":
                            // Any list containing "1" or "4", such as "AT+CMGL=4", sends three
                            // stored entries in three writes. "AT+CMGL=?" gives ["?"] and gets the
                            // index range instead.
                            if ((param.Count > 0) && ((param.Contains("1")) || (param.Contains("4"))))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CMGL: 0,1,,57\n07919762929090F004048160470008312181318121002A0412043004480020043D043E043C0435044000200039003600360031003700380032003000380032002E\n");
                                AsynchronousSocketListener.Send(state.workSocket, "+CMGL: 2,1,,159\n0791446742949940440C914467421845590008411051218463618C050003DC02010414043E0440043E0433043E04390020006100670065006E0074002C0020043F0435044004320430044F00200447043004410442044C00200444043B043004330430002800440065006100720020006100670065006E0074002C0020007400680069007300200069007300200074006800650020006600690072007300740020007000610072\nOK\n");
                                AsynchronousSocketListener.Send(state.workSocket, "+CMGL: 3,1,,89\n0791446742949940440C9144674218455900084110512184646146050003DC020200740020006F0066002000740068006500200066006C006100670029003A00200052006F00680063006800650065006C00610065006600750076006500380066\nOK\n");
                                return true;
                            }
                            else if ((param.Count == 1) && (param.Contains("?")))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CMGL: (0-4)\nOK\n");
                                return true;
                            }
                            break;
                        case "CMGR":
                            // CMGR needs at least two parameters with the first equal to "0". The
                            // second picks entry 0, 2 or 3; for example, "AT+CMGR=0,2" sends entry
                            // 2.
                            if (param.Count>1)
                            {
                                if (param[0]=="0")
                                {
                                    int param_index = 0;
                                    if (Int32.TryParse(param[1], out param_index)==true)
                                    {
                                        if (param_index == 0)
                                        {
                                            AsynchronousSocketListener.Send(state.workSocket, "+CMGR: 1,,57\n07919762929090F004048160470008312181318121002A0412043004480020043D043E043C0435044000200039003600360031003700380032003000380032002E\nOK\n");
                                            return true;
                                        }
                                        else if (param_index == 2)
                                        {
                                            AsynchronousSocketListener.Send(state.workSocket, "+CMGR: 2,1,,159\n0791446742949940440C914467421845590008411051218463618C050003DC02010414043E0440043E0433043E04390020006100670065006E0074002C0020043F0435044004320430044F00200447043004410442044C00200444043B043004330430002800440065006100720020006100670065006E0074002C0020007400680069007300200069007300200074006800650020006600690072007300740020007000610072\nOK\n");
                                            return true;
                                        }
                                        else if (param_index == 3)
                                        {
                                            AsynchronousSocketListener.Send(state.workSocket, "+CMGR: 3,1,,89\n0791446742949940440C9144674218455900084110512184646146050003DC020200740020006F0066002000740068006500200066006C006100670029003A00200052006F00680063006800650065006C00610065006600750076006500380066\nOK\n");
                                            return true;
                                        }
                                    }
                                    // With a first parameter of "0", any other or unparsable index
                                    // returns here with no reply and skips the "ERROR" below.
                                    return true;
                                }

                            }
                            break;
                        case "COPS":
                            // "AT+COPS=?" gives the operator list and "AT+COPS?" gives the current
                            // selection.
                            if (param.Contains("?"))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+COPS: (2,\"MegaFon RUS\",\"MegaFon\",\"25002\",0),(1,\"MTS-RUS\",\"MTS\",\"25001\",0),(1,\"Beeline\",\"Beeline\",\"25099\",0),,(0,1,2,3,4),(0,1,2)\nOK\n");
                                return true;
                            }else if(param.Contains("-=?=-"))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+COPS: 0,2,\"25002\",0\nOK\n");
                                return true;
                            }
                            break;
                        case "CGSN":
                            if (param.Count == 0)
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "357123032604166\nOK\n");
                                return true;
                            }
                            break;
                        case "GSN":
                            if (param.Count == 0)
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "357123032604166\nOK\n");
                                return true;
                            }
                            break;
                        // With an empty list CLAC sends the command list. With any parameters it
                        // returns without a reply.
                        case "CLAC":
                            if (param.Count == 0)
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "+CLAC:+CSMC,+CREG,+CUSD,+CGCLASS,+CSCS,+CCLK,+CPAS,+CFUN,+CBC,+GCAP,+CSQ,+GMR,+GMI,+CGMM,+CPIN,+CLVL,+CPMS,+CMGD,+CIMI,+CMGR,+COPS,+CGSN,+GSN,+CLAC+,^CARDLOCK,^CVOICE,^SYSINFO,^CPIN,^SPN,^CPBR\nOK\n");
                                return true;
                            }
                            return true;

                        default: break;

                    }
                    // Reached by an unknown name, or by a parameter shape that no case accepts.
                    AsynchronousSocketListener.Send(state.workSocket, "ERROR\n");
                    break;
                case '^':
                    // Uses the same scheme for "^" commands: "-=?=-" for "AT^X?" and "?" for
                    // "AT^X=?".
                    switch (cmd.ToUpper())
                    {
                        case "CARDLOCK":
                            if (param.Contains("-=?=-"))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "^CARDLOCK: 2,10,0\nOK\n");
                                return true;
                            }else if (param.Contains("?"))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "^CARDLOCK: (25001,25001)\nOK\n");
                                return true;
                            }
                            break;
                        case "CVOICE":
                            if (param.Contains("-=?=-"))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "^CVOICE:0,8000,16,20\nOK\n");
                                return true;
                            }else if (param.Contains("?"))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "^CVOICE:(0)\nOK\n");
                                return true;
                            }
                            break;
                        case "SYSINFO":
                            if (param.Count == 0)
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "^SYSINFO:2,1,0,3,1,,3\nOK\n");
                                return true;
                            }
                            break;
                        case "CPIN":
                            if (param.Contains("-=?=-"))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "^CPIN: READY,,10,3,10,3\nOK\n");
                                return true;
                            }
                            break;
                        case "SPN":
                            // SPN replies only when one of the parameters is "0", as in
                            // "AT^SPN=0".
                            if (param.Contains("0"))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, "^SPN:0,0,MegaFon\nOK\n");
                                return true;
                            }
                            break;
                        case "CPBR":
                            //AT^CPBR=index

                            if (param.Count == 1)
                            {
                                if (param.Contains("?"))
                                {
                                    AsynchronousSocketListener.Send(state.workSocket, "^CPBR: (1-250),24,25\nOK\n");
                                    return true;

                                }                                
                                else
                                {
                                    int param_index = 0;
                                    if (Int32.TryParse(param[0], out param_index))
                                    {
                                        if (param_index == 1)
                                        {
                                            AsynchronousSocketListener.Send(state.workSocket, "^CPBR: 1,\"0565\",129,\"810F08A1BBC3B6B1B0209FBEB4B0C0BABEB2\",1\nOK\n");
                                            return true;
                                        }
                                        else if (param_index == 2)
                                        {
                                            AsynchronousSocketListener.Send(state.workSocket, "^CPBR: 2,\"5347223899610902\",129,\"8004450066006C006100670020007000610072007400200032FF\",1\nOK\n");
                                            return true;
                                        }
                                        else
                                        {
                                            AsynchronousSocketListener.Send(state.workSocket, "+CME ERROR: 22\n");
                                            return true;
                                        }
                                    }
                                }
                            }
                            else if (param.Count==2)
                            {
                                // Two parameters give a range in either order, and each of entries
                                // 1 and 2 is sent if it lies between the bounds. So 1,250 and 2,1
                                // send both, while 3,5 sends neither and gets "+CME ERROR: 22". A
                                // bound below 1 gives "+CME ERROR: 21", and a non-number falls
                                // through to "ERROR".
                                int param_index = 0;
                                int param_index2 = 0;
                                bool IsNext = false;
                                if (Int32.TryParse(param[0], out param_index) && Int32.TryParse(param[1], out param_index2))
                                {
                                    if ((param_index2<1) || (param_index<1))
                                    {
                                        AsynchronousSocketListener.Send(state.workSocket, "+CME ERROR: 21\n");
                                        return true;
                                    }

                                    if (param_index<param_index2)
                                    {
                                        if ((param_index<=1) && (param_index2>=1))
                                        {
                                            AsynchronousSocketListener.Send(state.workSocket, "^CPBR: 1,\"0565\",129,\"810F08A1BBC3B6B1B0209FBEB4B0C0BABEB2\",1\n");
                                            IsNext = true;
                                        }
                                        if ((param_index <= 2) && (param_index2 >= 2))
                                        {
                                            AsynchronousSocketListener.Send(state.workSocket, "^CPBR: 2,\"5347223899610902\",129,\"8004450066006C006100670020007000610072007400200032FF\",1\nOK\n");
                                            IsNext = true;
                                        }
                                    }
                                    if (param_index >= param_index2)
                                    {
                                        if ((param_index >= 1) && (param_index2 <= 1))
                                        {
                                            AsynchronousSocketListener.Send(state.workSocket, "^CPBR: 1,\"0565\",129,\"810F08A1BBC3B6B1B0209FBEB4B0C0BABEB2\",1\n");
                                            IsNext = true;
                                        }
                                        if ((param_index >= 2) && (param_index2 <= 2))
                                        {
                                            AsynchronousSocketListener.Send(state.workSocket, "^CPBR: 2,\"5347223899610902\",129,\"8004450066006C006100670020007000610072007400200032FF\",1\nOK\n");
                                            IsNext = true;
                                        }
                                    }

                                    // On success a separate "OK" write follows the entries.
                                    if (IsNext==true)
                                    {
                                        AsynchronousSocketListener.Send(state.workSocket, "OK\n");
                                        return true;
                                    }
                                    else
                                    {
                                        AsynchronousSocketListener.Send(state.workSocket, "+CME ERROR: 22\n");
                                        return true;
                                    }
                                }
                            
                            }                            
                            break;

                        default: break;
                    }
                    AsynchronousSocketListener.Send(state.workSocket, "ERROR\n");
                    break;
                default:
                    // Plain "AT" check: the buffer is decoded, stripped of control characters and
                    // compared case-insensitively. So "at\r\n" gets "OK" and "ATZ\r" gets "ERROR".
                    string sdata = ASCIIEncoding.ASCII.GetString(state.buffer, 0, rcv_len);
                    TrimNonAscii(ref sdata);
                    sdata = sdata.Split('\r')[0];
                    if (sdata.ToUpper()=="AT")
                    {
                        AsynchronousSocketListener.Send(state.workSocket, "OK\n");
                    }
                    else
                        AsynchronousSocketListener.Send(state.workSocket, "ERROR\n");

                    break;
            }
            return true;
        }
    }
}

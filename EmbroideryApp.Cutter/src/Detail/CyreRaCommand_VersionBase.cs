/*
 * Covers commands that expect a reply: each sends fixed ASCII text and pulls values from the reply
 * with a regular expression. The shared base decodes the bytes, takes the first match and returns
 * capture group 1 as the single string argument. Subclasses reshape that value, lowercasing a MAC
 * address or splitting feed values into integers. The BD:10 and BD:13 commands parse on their own
 * with three- and two-capture patterns and return integers.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace EmbroideryApp.Cutter.Detail
{
    public class CyreRaCommandVersionBase : CyreRaCommand
    {
        protected Regex _regex;
        protected string _cmd;
        public override byte[] FormCommand(object[] objects = null)
        {
            return AsciiToBytes(_cmd);
        }

        public override bool HasResponse()
        {
            return true;
        }

        /// <summary>
        /// This hook lets a subclass derive a state from the captures, but no class here overrides
        /// it, so base results carry a null specialResponse.
        /// </summary>
        protected virtual CyreRaCommandResponseType? SpecialResponseHandler(GroupCollection groups)
        {
            return null;
        }

        public override CyreRaCommandResponse? ParseResponse(byte[] response)
        {
            var text = BytesToAscii(response);
            // Match scans the whole text, so anything before the pattern is skipped and only the
            // first match is used.
            var match = _regex.Match(text);
            if (!match.Success) return null;
            if (match.Groups.Count != 2) return null;

            var special = SpecialResponseHandler(match.Groups);

            var val = match.Groups[1].Value;

            return new CyreRaCommandResponse { StringArgs = new [] { val }, specialResponse = special };
        }
    }

    /// <summary>
    /// This class and the next both send SETWIFI=3 and differ only in which reply field the pattern
    /// picks out.
    /// </summary>
    public class CyreRaCommand_SETWIFI3_GetMac : CyreRaCommandVersionBase
    {
        public CyreRaCommand_SETWIFI3_GetMac()
        {
            _cmd = "SETWIFI=3;";
            _regex = new Regex(@"[; ]*MAC=([0-9a-fA-F:]+);");
        }
    }
    public class CyreRaCommand_SETWIFI3_GetWifiFirmwareVersion : CyreRaCommandVersionBase
    {
        public CyreRaCommand_SETWIFI3_GetWifiFirmwareVersion()
        {
            _cmd = "SETWIFI=3;";
            _regex = new Regex(@"[; ]*WIFIVER=([0-9.]+);");
        }
    }
    public class CyreRaCommand_GETMAC : CyreRaCommandVersionBase
    {
        public CyreRaCommand_GETMAC()
        {
            _cmd = "GETMAC;";
            _regex = new Regex(@"[; ]*MAC=([0-9a-fA-F:]+);");
        }

        /// <summary>
        /// Lowercases the capture, so "MAC=AB:CD:EF;" yields "ab:cd:ef", and the base's special
        /// state is carried over.
        /// </summary>
        public override CyreRaCommandResponse? ParseResponse(byte[] response)
        {
            var res = base.ParseResponse(response);
            if (res == null) return null;
            var x = res.Value.StringArgs.ElementAt(0).ToLower();
            return new CyreRaCommandResponse
            {
                StringArgs = new [] { x },
                specialResponse = res.Value.specialResponse
            };
        }
    }

    public class CyreRaCommand_feedStatus_BD36 : CyreRaCommandVersionBase
    {
        public CyreRaCommand_feedStatus_BD36()
        {
            _cmd = "BD:36;";
            // The capture allows digits and commas only, so a reply with a negative value fails to
            // match and yields null.
            _regex = new Regex(@"RCMD=36,([0-9,]*);");
        }

        public override CyreRaCommandResponse? ParseResponse(byte[] response)
        {
            var res = base.ParseResponse(response);
            if (res == null) return null;
            // Exactly two values are required: "12,34" gives fedIn with IntArgs {12, 34}, "0,0"
            // gives fedOut, and an empty capture splits into one element and yields null.
            var qtop = res.Value.StringArgs.ElementAt(0).Split(',');
            if (qtop.Length != 2) return null;
            try
            {
                var x = (
                    int.Parse(qtop[0]),
                    int.Parse(qtop[1])
                );
                return new CyreRaCommandResponse
                {
                    specialResponse = x == (0, 0) ? CyreRaCommandResponseType.fedOut : (CyreRaCommandResponseType?)CyreRaCommandResponseType.fedIn,
                    IntArgs = new[] { x.Item1, x.Item2 }
                };
            }
            catch
            {
                // A piece int.Parse rejects, such as the empty string in "5," or a value beyond
                // int range, ends here as null.
                return null;
            }
        }
    }

    public class CyreRaCommand_ejectMat_BD36_N10000 : CyreRaCommandVersionBase
    {
        public CyreRaCommand_ejectMat_BD36_N10000()
        {
            _cmd = "BD:36,-10000,0,1;";
            // The base parser is used unchanged, so "RCMD=36,0,0;" yields the string "0,0" rather
            // than integers.
            _regex = new Regex(@"RCMD=36,([0-9,]*);");
        }
    }

    public class CyreRaCommand_BD10_ReturnArgs3 : CyreRaCommand
    {
        public override byte[] FormCommand(object[] objects = null)
        {
            return AsciiToBytes(";BD:10;");
        }

        public override bool HasResponse()
        {
            return true;
        }

        public override CyreRaCommandResponse? ParseResponse(byte[] response)
        {
            var text = BytesToAscii(response);
            var match = _rx.Match(text);
            if (!match.Success) return null;
            if (match.Groups.Count != 4) return null;
            // Skip(1) drops group 0, the whole match. The pattern accepts any mix of '-' and
            // digits, so a capture like "1-2" matches yet makes int.Parse throw, and nothing here
            // catches that.
            var _nums = Enumerable.Range(0, match.Groups.Count)
                                    .Select(i => match.Groups[i])
                                    .Skip(1)
                                    .Select(x => int.Parse(x.Value))
                                    .ToArray();
            if (_nums == null) return null;
            var nums = (_nums[0], _nums[1], _nums[2]);

            CyreRaCommandResponseType? special = null;
            // The reply 1,0,2 is checked before the Item1 > 0 rule and is reported as blade error
            // with IntArgs rewritten to 0,0,2.
            if (nums.Item1 == 1 && nums.Item2 == 0 && nums.Item3 == 2)
            {
                return new CyreRaCommandResponse
                {
                    specialResponse = CyreRaCommandResponseType.machineStatus_blade_error,
                    IntArgs = new[] { 0, 0, 2 }
                };
            }
            else if (nums.Item1 > 0)
            {
                // With a positive first value, "1,3,0" gives busy and "1,0,0" gives paused,
                // whatever the third value.
                special = nums.Item2 > 0 ? CyreRaCommandResponseType.machineStatus_busy : CyreRaCommandResponseType.machineStatus_paused;
            }
            else if (nums.Item1 == 0 && nums.Item2 == 0 && nums.Item3 == 0)
            {
                special = CyreRaCommandResponseType.machineStatus_standby;
            }
            else if (nums.Item1 == 0 && nums.Item2 == 0 && nums.Item3 == 2)
            {
                special = CyreRaCommandResponseType.machineStatus_blade_error;
            }

            // Other combinations, such as "0,1,0" or a negative first value, return the three
            // integers with no special state.
            return new CyreRaCommandResponse { specialResponse = special, IntArgs = new [] { nums.Item1, nums.Item2, nums.Item3 } };
        }

        Regex _rx = new Regex(@"RCMD=10,([-0-9]+),([-0-9]+),([-0-9]+);");
    }

    public class CyreRaCommand_BD13_ReturnArgs2 : CyreRaCommand
    {
        public override byte[] FormCommand(object[] objects = null)
        {
            return AsciiToBytes(";BD:13;");
        }

        public override bool HasResponse()
        {
            return true;
        }

        public override CyreRaCommandResponse? ParseResponse(byte[] response)
        {
            var text = BytesToAscii(response);
            var match = _rx.Match(text);
            if (!match.Success) return null;
            if (match.Groups.Count != 3) return null;
            
            var _nums = Enumerable.Range(0, match.Groups.Count)
                                    .Select(i => match.Groups[i])
                                    .Skip(1)
                                    .Select(x => int.Parse(x.Value))
                                    .ToArray();
            var nums = (_nums[0], _nums[1]);

            // Returns both integers with no state, so "RCMD=13,40,100;" gives IntArgs {40, 100}; a
            // capture like "4-0" makes int.Parse throw, as in BD:10.
            return new CyreRaCommandResponse { IntArgs = new[] { nums.Item1, nums.Item2 } };
        }
        Regex _rx = new Regex(@"RCMD=13,([-0-9]+),([-0-9]+);");
    }
}

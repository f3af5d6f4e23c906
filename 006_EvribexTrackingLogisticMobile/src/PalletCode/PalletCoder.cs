/*
 * Expands a compact pallet barcode into its SSCC and a list of item codes. Decode first measures
 * the item prefix and sequence-number widths from the first item, then uses SplitBarcode to cut
 * the code into SSCC, type/country text and item blocks. Each block is expanded into one item per
 * sequence number, and each item passes through AdjustGSTagSeparators to insert <GS> separators.
 * The two width fields are shared state that every Decode call overwrites before the items are
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PalletCode
{
    public class PalletCoder
    {
        readonly string _Pindicator;
        readonly string _Qindicator;
        readonly string _Mindicator;
        readonly string _RepeatSign;
        /// <summary>
        /// Constructor defaults only; Decode replaces both values from the first item of each
        /// pallet code, and those values then apply to every item in that code.
        /// </summary>
        int _MCFixedPrefixLength;
        int _MCSequenceNoLength;


        private static readonly string _gsSeparator = ((char)0x1D).ToString(); // char <GS>

        /// <summary>
        /// Matches a complete code built from AI 01 (14 digits), AI 10 (8 digits), AI 21 (6 digits)
        /// and a trailing AI 240 of any length, with no separators between them.
        /// </summary>
        private static readonly Regex _sgtinRegExp = new Regex(@"^01(?<AI01>\d{14})10(?<AI10>\d{8})21(?<AI21>\d{6})240(?<AI240>\d+)$", RegexOptions.Compiled);

        // regex match group names
        private static readonly IEnumerable<string> _sgtinGroupNames = _sgtinRegExp.GetGroupNames();

        public PalletCoder()
        {
            _Pindicator = "P:";
            _Qindicator = "Q:";
            _Mindicator = "M:";
            _MCFixedPrefixLength = 29;
            _MCSequenceNoLength = 5;
            _RepeatSign = "x";
        }

        /// <summary>
        /// Splits source on every occurrence of splitter. An empty source yields one empty part,
        /// and adjacent splitters yield empty parts. With includeSplitterInParts set, each later
        /// part keeps the splitter at its start.
        /// </summary>
        private static String[] Split(String splitter, String source, Boolean includeSplitterInParts)
        {
            List<String> splinters = new List<String>();
            int _lenghtOfSplitter = splitter.Length;
            int _indexOfSplitter;
            String _restOfSource = (String)source.Clone();
            while ((_indexOfSplitter = _restOfSource.IndexOf(splitter)) >= 0)
            {
                splinters.Add(_restOfSource.Substring(0, _indexOfSplitter));
                _restOfSource = _restOfSource.Substring(includeSplitterInParts ? _indexOfSplitter : _indexOfSplitter + _lenghtOfSplitter, includeSplitterInParts ? _restOfSource.Length - _indexOfSplitter : _restOfSource.Length - (_indexOfSplitter + _lenghtOfSplitter));
            }
            splinters.Add(_restOfSource);
            return splinters.ToArray();
        }

        /// <summary>
        /// The expected layout is
        /// "P:&lt;sscc&gt;Q:&lt;type&gt;M:&lt;prefix&gt;(&lt;seq&gt;;&lt;steps&gt;)&lt;rest&gt;M:...".
        /// The Q: section is optional, and the parsed text between Q: and M: is not returned.
        /// </summary>
        public void Decode(string PalletCode, out string SSCC, out List<string> PalletContent)
        {
            // The prefix width is the distance from the first "M:" to the first "(". For
            // "M:ABC(00010)X" it is 3.
            int _idxMInd = PalletCode.IndexOf(this._Mindicator) + this._Mindicator.Length;
            int _idxOpenBrkt = PalletCode.IndexOf("(");
            this._MCFixedPrefixLength = _idxOpenBrkt - _idxMInd;

            // The sequence width runs from the first "(" to the first ";" if the code has one,
            // otherwise to the first ")". For "(00010;2x3)" it is 5.
            int _idxOpenBrkt2 = PalletCode.IndexOf("(") + 1;
            int _NoLngIdxtmp = PalletCode.Contains(";") ? PalletCode.IndexOf(";") : PalletCode.IndexOf(")");
            this._MCSequenceNoLength = _NoLngIdxtmp - _idxOpenBrkt2;

            string[] _splittedPalletCode = SplitBarcode(PalletCode);
            SSCC = _splittedPalletCode[0].Substring(this._Pindicator.Length);
            PalletContent = new List<string>();
            // Parts 0 and 1 hold the SSCC and type/country text, so item blocks start at index 2.
            for (int i = 2; i < _splittedPalletCode.Length; i++)
            {
                string _mc = _splittedPalletCode[i].Substring(0, this._MCFixedPrefixLength);
                string _EXP = _splittedPalletCode[i].Substring(_splittedPalletCode[i].IndexOf(")") + 1);
                string _Seq = _splittedPalletCode[i].Substring(_splittedPalletCode[i].IndexOf("(") + 1, this._MCSequenceNoLength);
                // For "(00010;2x3;5)" this yields the step tokens "2x3" and "5". A block without
                // ";" has no steps.
                var _repeatings = _splittedPalletCode[i].Contains(";") ? _splittedPalletCode[i].Substring(_splittedPalletCode[i].IndexOf(";") + 1, (_splittedPalletCode[i].IndexOf(")") - _splittedPalletCode[i].IndexOf(";") - 1)).Split(';') : new string[0];
                // Parsing as a number drops leading zeros, so the value is re-padded to the
                // measured width below.
                double _SeqNo = double.Parse(_Seq);
                string _tmpPalletItem = AdjustGSTagSeparators(_mc + _SeqNo.ToString().PadLeft(_MCSequenceNoLength, '0') + _EXP);
                PalletContent.Add(_tmpPalletItem);

                double _prevSeqNo = _SeqNo;
                if (_repeatings.Length > 0)
                {
                    for (int j = 0; j < _repeatings.Length; j++)
                    {
                        
                        // "dxn" means jump by d, then add n-1 consecutive numbers. From 10, "2x3"
                        // emits 12, 13 and 14.
                        if (_repeatings[j].Contains(this._RepeatSign))
                        {
                            _tmpPalletItem = AdjustGSTagSeparators(_mc + (_prevSeqNo + double.Parse(_repeatings[j].Substring(0, _repeatings[j].IndexOf(this._RepeatSign)))).ToString().PadLeft(this._MCSequenceNoLength, '0') + _EXP);
                            PalletContent.Add(_tmpPalletItem);
                            _prevSeqNo += double.Parse(_repeatings[j].Substring(0, _repeatings[j].IndexOf(this._RepeatSign)));

                            for (int k = 1; k < double.Parse(_repeatings[j].Substring(_repeatings[j].IndexOf(this._RepeatSign) + 1)); k++)
                            {
                                _tmpPalletItem = AdjustGSTagSeparators(_mc + (_prevSeqNo + 1).ToString().PadLeft(this._MCSequenceNoLength, '0') + _EXP);
                                PalletContent.Add(_tmpPalletItem);
                                _prevSeqNo += 1;
                            }

                        }
                        else if (!_repeatings[j].Contains("("))
                        {

                            // A plain token is a jump from the previous number. After 14, "5"
                            // emits 19. Tokens containing "(" are skipped.
                            _tmpPalletItem = AdjustGSTagSeparators(_mc + (_prevSeqNo + double.Parse(_repeatings[j])).ToString().PadLeft(this._MCSequenceNoLength, '0') + _EXP);
                            PalletContent.Add(_tmpPalletItem);
                            _prevSeqNo += double.Parse(_repeatings[j]);
                        }
                    }



                }

            }
               
        }

        /// <summary>
        /// Leaves codes that do not fully match the regex unchanged.
        /// </summary>
        private string AdjustGSTagSeparators(string rawCode)
        {
            Match match = _sgtinRegExp.Match(rawCode);
            if (!match.Success)
            {
                // not sgtin -> no adjusting possible
                return rawCode;
            }

            IEnumerable<string> groupsToAdust;

            // AI 10 must be followed by <GS>
            groupsToAdust = _sgtinGroupNames.Where(gn => gn == "AI10");
            foreach (string _sgtinGroupName in groupsToAdust)
            {
                if (match.Groups[_sgtinGroupName].Success)
                {
                    // Replace acts on every occurrence of "10" plus the value in the string, not
                    // only at the matched position.
                    rawCode = rawCode.Replace("10" + match.Groups[_sgtinGroupName].Value, "10" + match.Groups[_sgtinGroupName].Value + _gsSeparator);
                }
            }
            // AI 21 must be followed by <GS>
            groupsToAdust = _sgtinGroupNames.Where(gn => gn == "AI21");
            foreach (string _sgtinGroupName in groupsToAdust)
            {
                if (match.Groups[_sgtinGroupName].Success)
                {
                    rawCode = rawCode.Replace("21" + match.Groups[_sgtinGroupName].Value, "21" + match.Groups[_sgtinGroupName].Value + _gsSeparator);
                }
            }
            // AI 240 could be followed by <GS>
            groupsToAdust = _sgtinGroupNames.Where(gn => gn == "AI240");
            foreach (string _sgtinGroupName in groupsToAdust)
            {
                if (match.Groups[_sgtinGroupName].Success)
                {
                    // The regex anchors AI 240 at the end, so the separator appended after its
                    // value lands at the end of the string and is removed by the step below.
                    rawCode = rawCode.Replace("240" + match.Groups[_sgtinGroupName].Value, "240" + match.Groups[_sgtinGroupName].Value + _gsSeparator);
                }
            }

            // ensure that the tag is not ending with <GS>, because it could result in duplicate tags when matching fails
            if (rawCode.EndsWith(_gsSeparator))
            {
                rawCode = rawCode.Substring(0, rawCode.Length - _gsSeparator.Length);
            }

            return rawCode;
        }


        /// <summary>
        /// Returns the text before Q: (or before M: when there is no Q:) with its "P:" still
        /// attached. Next comes the type/country text, or an empty string when only M: is present,
        /// and then one part per item.
        /// </summary>
        string[] SplitBarcode(string _PalletCode)
        {
            List<string> _splittedPalletCode = new List<string>();
            string _ssccTemp = _PalletCode;
            // When there is neither Q: nor M:, the whole code is the single part, so Decode
            // produces no items.
            if (_ssccTemp.IndexOf(this._Qindicator) != -1)
                _ssccTemp = _ssccTemp.Substring(0, _ssccTemp.IndexOf(this._Qindicator));
            else if (_ssccTemp.IndexOf(this._Mindicator) != -1)
                _ssccTemp = _ssccTemp.Substring(0, _ssccTemp.IndexOf(this._Mindicator));
            _splittedPalletCode.Add(_ssccTemp);

            if ((_PalletCode.IndexOf(this._Qindicator) != -1) & (_PalletCode.IndexOf(this._Mindicator) != -1))
            {
                int _l = _PalletCode.IndexOf(this._Mindicator) - _PalletCode.IndexOf(this._Qindicator) - this._Qindicator.Length;
                // The offset 2 equals the length of "Q:".
                String _typeCountry = _PalletCode.Substring(_PalletCode.IndexOf(this._Qindicator) + 2, _l);
                _splittedPalletCode.Add(_typeCountry);
            }
            else if (_PalletCode.IndexOf(this._Mindicator) != -1)
                _splittedPalletCode.Add(string.Empty);

            string _MCtemp = _PalletCode;
            if (_MCtemp.IndexOf(this._Mindicator) != -1)
            {
                _MCtemp = _MCtemp.Substring(_MCtemp.IndexOf(this._Mindicator) + this._Mindicator.Length);
                // Splitting after the first "M:" makes the first part the first item and drops
                // every "M:" marker.
                _splittedPalletCode.AddRange(Split(this._Mindicator, _MCtemp, false));
            }
            return _splittedPalletCode.ToArray();
        }
    }
}

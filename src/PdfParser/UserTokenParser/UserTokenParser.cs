/*
 * Finds user tokens in PDF text that is split into content elements, and records which fragment
 * characters each token covers. ParseTokens walks one shared ParserState, skipping non-consumable
 * elements, and at each character calls ParseOrMoveBack, which rewinds the state on failure so the
 * scan can retry one character later. A token is the opening character three times, then a name,
 * then either a colon and a value or, for the names split and delete, nothing, and finally the
 * closing character three times. Every step rejects a character on a different line from the
 * token's first character, so a token never spans lines.
 */
using PdfTools.FourHeights.PdfToolbox.Geometry.Real;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing.PdfParser.UserTokenParser
{
    public class UserTokenParser
    {
        /// <summary>
        /// Characters that lose their backslash when escaped; any other escaped character keeps it,
        /// so a backslash before 'q' yields the two characters backslash and 'q'.
        /// </summary>
        private static readonly IReadOnlyCollection<char> EscapableCharacters = new ReadOnlyCollection<char>(new[] { '<', '>', '[', ']', '{', '}', ':' });

        /// <summary>
        /// Only the first character of each sequence is ever compared, and the opening and closing
        /// checks each require it three times in a row.
        /// </summary>
        private readonly string _openingSequence;
        private readonly string _closingSequence;

        public UserTokenParser(string openingSequence, string closingSequence)
        {
            _openingSequence = openingSequence;
            _closingSequence = closingSequence;
        }

        /// <summary>
        /// Returns tokens in document order; each loop pass skips a whole element, consumes a whole
        /// token, or advances one character after a failed attempt.
        /// </summary>
        public ParsedToken[] ParseTokens(List<ParserStateContentElement> parserStateContentElements)
        {
            var parsedUserTokens = new List<ParsedToken>();
            var parserState = new ParserState(parserStateContentElements);

            while (!parserState.IsEndOfString)
            {
                if (!parserState.IsInConsumableTextState)
                {
                    // contents have to get 'merged', otherwise it is not possible
                    // to detect tokens split across multiple text chunks in the PDF
                    parserState.GoToNextTextElement();
                    continue;
                }

                // Because a failed attempt has been rewound, stepping one character finds a token
                // that starts inside it: with opening character '<', the text '<<<<<<split>>>'
                // fails at its first three positions and succeeds at the fourth.
                if (ParseOrMoveBack(parserState, out var userToken))
                    parsedUserTokens.Add(userToken);
                else
                    parserState.MoveNextCharacter();
            }

            return parsedUserTokens.ToArray();
        }

        /// <summary>
        /// Saves the consumed-character count first; on failure MoveBackTo restores it, undoing
        /// whatever a partial parse consumed, so ParseTokens can retry from the next character.
        /// </summary>
        public bool ParseOrMoveBack(ParserState parserState, out ParsedToken parsedToken)
        {
            var consumedCharacters = parserState.GetNumberOfConsumedCharacters();
            if (TryParse(parserState, out parsedToken))
                return true;
            parserState.MoveBackTo(consumedCharacters);
            return false;
        }

        /// <summary>
        /// Runs the steps in order on the same state; the name step stops on the colon or first
        /// closing character without consuming it, and the next step consumes it. Trace with
        /// opening '&lt;' and closing '&gt;': '&lt;&lt;&lt;name:Jo\&gt;n&gt;&gt;&gt;' gives name
        /// 'name' and value 'Jo&gt;n'.
        /// </summary>
        private bool TryParse(ParserState parserState, out ParsedToken outToken)
        {
            string tokenValue = null;
            // Assigned up front so the out parameter holds an empty token on every failure path.
            outToken = new ParsedToken("", "", new List<TokenAffectedFragmentIndex>());
            var affectedFragmentIndexes = new List<TokenAffectedFragmentIndex>();
            // Captured before anything is consumed, so every step compares positions against the
            // token's start.
            var firstCharacterPosition = parserState.CurrentCharacter.CharacterPosition;

            if (!TryParseOpeningSequence(parserState, affectedFragmentIndexes, firstCharacterPosition))
                return false;
            if (!TryParseTokenName(parserState, affectedFragmentIndexes, firstCharacterPosition, out var tokenName))
                return false;

            // Split and delete tokens carry no value, so their tokenValue stays null. A name like
            // 'split' ended by a colon also skips this block and then fails, because the closing
            // sequence is expected at the colon.
            if (!IsSplitToken(tokenName) && !IsDeleteToken(tokenName))
            {
                if (!TryParseColon(parserState, affectedFragmentIndexes, firstCharacterPosition))
                    return false;
                if (!TryParseTokenValue(parserState, affectedFragmentIndexes, firstCharacterPosition, out tokenValue))
                    return false;
            }
            
            if (!TryParseClosingSequence(parserState, affectedFragmentIndexes, firstCharacterPosition))
                return false;

            outToken = new ParsedToken(tokenName, tokenValue, affectedFragmentIndexes);
            return true;
        }

        public bool TryParseOpeningSequence(ParserState parserState, IList<TokenAffectedFragmentIndex> affectedFragmentIndexes, Quadrilateral firstCharacterPosition)
        {
            var firstCharacter = _openingSequence.First();
            // Each pass checks position, end of input and the first opening character, then
            // consumes it and records its fragment index.
            for (var i = 0; i < 3; i++)
            {
                if (IsCharacterOnNewLine(parserState.CurrentCharacter.CharacterPosition, firstCharacterPosition, parserState.CurrentHeuristic))
                    return false;

                if (parserState.IsEndOfString)
                    return false;

                if (!parserState.CurrentCharacter.Content.Equals(firstCharacter))
                    return false;

                parserState.UpdateIndexesAndMoveNext(affectedFragmentIndexes);
            }
            return true;
        }

        /// <summary>
        /// Reads the name up to a colon or the first closing character without consuming either. A
        /// name ended by the closing character is accepted only if it is split or delete, and is
        /// then lowercased; a name ended by a colon must be non-empty and keeps its case.
        /// Whitespace or an opening character fails the name.
        /// </summary>
        public bool TryParseTokenName(ParserState parserState, IList<TokenAffectedFragmentIndex> affectedFragmentIndexes, Quadrilateral firstCharacterPosition, out string tokenName)
        {
            tokenName = null;
            var nameBuilder = new StringBuilder();
            var nextCharacterIsEscaped = false;

            while (!parserState.IsEndOfString)
            {
                if (IsCharacterOnNewLine(parserState.CurrentCharacter.CharacterPosition, firstCharacterPosition, parserState.CurrentHeuristic))
                    return false;

                // Escape handling runs before the other checks, so an escaped colon, closing
                // character or whitespace joins the name instead of ending or failing it.
                if (TryParseBackSlash(parserState, affectedFragmentIndexes, nameBuilder, ref nextCharacterIsEscaped))
                    continue;
                if (TryParseEscapeCharacter(parserState, affectedFragmentIndexes, nameBuilder, ref nextCharacterIsEscaped))
                    continue;

                if (_closingSequence.First().Equals(parserState.CurrentCharacter.Content))
                {
                    if (!IsSplitToken(nameBuilder.ToString()) && !IsDeleteToken(nameBuilder.ToString()))
                        return false;

                    tokenName = nameBuilder.ToString().ToLower();
                    return true;
                }

                if (_openingSequence.First().Equals(parserState.CurrentCharacter.Content))
                {
                    parserState.MovePreviousCharacter();
                    return false;
                }
                if (char.IsWhiteSpace(parserState.CurrentCharacter.Content))
                    return false;

                if (':'.Equals(parserState.CurrentCharacter.Content))
                {
                    if (nameBuilder.Length == 0)
                        return false;

                    tokenName = nameBuilder.ToString();
                    return true;
                }

                nextCharacterIsEscaped = false;
                nameBuilder.Append(parserState.CurrentCharacter.Content);
                parserState.UpdateIndexesAndMoveNext(affectedFragmentIndexes);
            }

            tokenName = null;
            return false;
        }
        private static bool TryParseColon(ParserState parserState, IList<TokenAffectedFragmentIndex> affectedFragmentIndexes, Quadrilateral firstCharacterPosition)
        {
            if (!':'.Equals(parserState.CurrentCharacter.Content))
                return false;
            if (IsCharacterOnNewLine(parserState.CurrentCharacter.CharacterPosition, firstCharacterPosition, parserState.CurrentHeuristic))
                return false;

            parserState.UpdateIndexesAndMoveNext(affectedFragmentIndexes);
            return true;
        }

        /// <summary>
        /// Reads the value up to the first closing character without consuming it; an empty value
        /// fails, so '&lt;&lt;&lt;a:&gt;&gt;&gt;' is not a token. Unlike the name, spaces and
        /// colons are kept, so 'a b:c' is a valid value.
        /// </summary>
        public bool TryParseTokenValue(ParserState parserState, IList<TokenAffectedFragmentIndex> affectedFragmentIndexes, Quadrilateral firstCharacterPosition, out string tokenValue)
        {
            tokenValue = null;
            var nameBuilder = new StringBuilder();
            var nextCharacterIsEscaped = false;

            while (!parserState.IsEndOfString)
            {
                if (IsCharacterOnNewLine(parserState.CurrentCharacter.CharacterPosition, firstCharacterPosition, parserState.CurrentHeuristic))
                    return false;

                if (TryParseBackSlash(parserState, affectedFragmentIndexes, nameBuilder, ref nextCharacterIsEscaped))
                    continue;
                if (TryParseEscapeCharacter(parserState, affectedFragmentIndexes, nameBuilder, ref nextCharacterIsEscaped))
                    continue;

                if (_openingSequence.First().Equals(parserState.CurrentCharacter.Content))
                {
                    parserState.MovePreviousCharacter();
                    return false;
                }
                if (_closingSequence.First().Equals(parserState.CurrentCharacter.Content))
                {
                    if (nameBuilder.Length == 0)
                        return false;
                    tokenValue = nameBuilder.ToString();
                    return true;
                }

                nextCharacterIsEscaped = false;
                nameBuilder.Append(parserState.CurrentCharacter.Content);
                parserState.UpdateIndexesAndMoveNext(affectedFragmentIndexes);
            }

            tokenValue = null;
            return false;
        }

        /// <summary>
        /// Works like TryParseOpeningSequence with the first closing character, consuming all three
        /// so ParseTokens resumes right after the token.
        /// </summary>
        public bool TryParseClosingSequence(ParserState parserState, IList<TokenAffectedFragmentIndex> affectedFragmentIndexes, Quadrilateral firstCharacterPosition)
        {
            var firstCharacter = _closingSequence.First();
            for (var i = 0; i < 3; i++)
            {
                if (IsCharacterOnNewLine(parserState.CurrentCharacter.CharacterPosition, firstCharacterPosition, parserState.CurrentHeuristic))
                    return false;

                if (parserState.IsEndOfString)
                    return false;

                if (!parserState.CurrentCharacter.Content.Equals(firstCharacter))
                    return false;

                parserState.UpdateIndexesAndMoveNext(affectedFragmentIndexes);
            }
            return true;
        }

        /// <summary>
        /// An unescaped backslash only sets the flag; a second one in a row appends a single
        /// backslash and clears it. The backslash is consumed either way, so it counts among the
        /// token's affected fragments.
        /// </summary>
        private static bool TryParseBackSlash(ParserState parserState, IList<TokenAffectedFragmentIndex> affectedFragmentIndexes, StringBuilder stringBuilder, ref bool nextCharacterIsEscaped)
        {
            if (!parserState.CurrentCharacter.Content.Equals('\\'))
                return false;

            if (nextCharacterIsEscaped)
            {
                stringBuilder.Append('\\');
                nextCharacterIsEscaped = false;
            }
            else
            {
                nextCharacterIsEscaped = true;
            }

            parserState.UpdateIndexesAndMoveNext(affectedFragmentIndexes);
            return true;
        }

        /// <summary>
        /// Runs only right after a lone backslash and consumes the current character whatever it
        /// is: an escaped '&gt;' appends '&gt;', while an escaped 'q' appends backslash and 'q'.
        /// </summary>
        private static bool TryParseEscapeCharacter(ParserState parserState, IList<TokenAffectedFragmentIndex> affectedFragmentIndexes, StringBuilder stringBuilder, ref bool nextCharacterIsEscaped)
        {
            if (!nextCharacterIsEscaped)
                return false;

            var currentCharacter = parserState.CurrentCharacter.Content;
            // if the character is escapable, the backslash will be removed
            // if not, the backslash will be kept in the parsed value
            var appendedString = EscapableCharacters.Contains(currentCharacter)
                ? currentCharacter.ToString()
                : "\\" + currentCharacter;
            nextCharacterIsEscaped = false;
            stringBuilder.Append(appendedString);
            parserState.UpdateIndexesAndMoveNext(affectedFragmentIndexes);
            return true;
        }

        private static bool IsSplitToken(string str)
        {
            // Case-insensitive, so 'Split' and 'SPLIT' both match.
            return string.Equals(str, "split", StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsDeleteToken(string str)
        {
            return string.Equals(str, "delete", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// A character counts as on a new line when its bottom-left Y differs from the first
        /// character's by more than heuristic, or its X lies left of the first character; with
        /// heuristic 2, first Y 100 and current Y 97.5, the difference 2.5 exceeds 2. A default
        /// first position turns the check off.
        /// </summary>
        private static bool IsCharacterOnNewLine(Quadrilateral currentCharacterPosition, Quadrilateral firstCharacterPosition, double heuristic)
        {
            if (firstCharacterPosition.Equals(default(Quadrilateral)))
                return false;

            if (Math.Abs(currentCharacterPosition.BottomLeft.Y - firstCharacterPosition.BottomLeft.Y) > heuristic)
                return true;

            if (currentCharacterPosition.BottomLeft.X < firstCharacterPosition.BottomLeft.X)
                return true;

            return false;
        }
    }
}

/*
 * Walks the characters of all text elements as one sequence, so that a token running across
 * elements or fragments can be read in one pass. Elements without text are stepped over. Every
 * move forward is remembered, so the parser can go back to any earlier position.
 */
using System.Collections.Generic;
using PdfTools.FourHeights.PdfToolbox.Geometry.Real;

namespace taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing.PdfParser.UserTokenParser;

public class ParserState
{
    private readonly List<ParserStateContentElement> _elements;
    /// <summary>
    /// The position (element, fragment, character) before each character consumed so far.
    /// </summary>
    private readonly List<(int, int, int)> _consumedPositions = [];
    private int _element;
    private int _fragment;
    private int _character;

    public ParserState(List<ParserStateContentElement> elements)
    {
        _elements = elements;
    }

    public bool IsEndOfString => _element >= _elements.Count;

    /// <summary>
    /// False where the current element or fragment has no character left to read.
    /// </summary>
    public bool IsInConsumableTextState =>
        !IsEndOfString && _fragment < CurrentFragments.Count && _character < CurrentFragments[_fragment].Text.Length;

    /// <summary>
    /// A blank character with no position at the end.
    /// </summary>
    public ParserCharacter CurrentCharacter => IsInConsumableTextState
        ? new ParserCharacter(CurrentFragments[_fragment].Text[_character], CurrentFragments[_fragment].CharacterPositions[_character])
        : new ParserCharacter(' ', default);

    /// <summary>
    /// Half the current fragment's font size: how far a character's baseline may lie from the
    /// token's first one and still count as the same line.
    /// </summary>
    public double CurrentHeuristic => IsInConsumableTextState ? CurrentFragments[_fragment].FontSize / 2 : 0;

    private IReadOnlyList<ParserStateTextFragment> CurrentFragments => _elements[_element].TextFragments;

    /// <summary>
    /// Steps over what has no character left, up to the next character of a text element.
    /// </summary>
    public void GoToNextTextElement()
    {
        while (!IsEndOfString && !IsInConsumableTextState)
        {
            _character = 0;
            if (++_fragment < CurrentFragments.Count)
                continue;
            _fragment = 0;
            _element++;
        }
    }

    public int GetNumberOfConsumedCharacters() => _consumedPositions.Count;

    public void MoveBackTo(int numberOfConsumedCharacters)
    {
        if (numberOfConsumedCharacters >= _consumedPositions.Count)
            return;
        (_element, _fragment, _character) = _consumedPositions[numberOfConsumedCharacters];
        _consumedPositions.RemoveRange(numberOfConsumedCharacters, _consumedPositions.Count - numberOfConsumedCharacters);
    }

    public void MovePreviousCharacter()
    {
        if (_consumedPositions.Count > 0)
            MoveBackTo(_consumedPositions.Count - 1);
    }

    public void MoveNextCharacter()
    {
        if (IsEndOfString)
            return;
        _consumedPositions.Add((_element, _fragment, _character));
        _character++;
        GoToNextTextElement();
    }

    /// <summary>
    /// Adds the current character's element and fragment to the list, once each, and moves on.
    /// </summary>
    public void UpdateIndexesAndMoveNext(IList<TokenAffectedFragmentIndex> affectedFragmentIndexes)
    {
        var index = new TokenAffectedFragmentIndex(_element, _fragment);
        if (!affectedFragmentIndexes.Contains(index))
            affectedFragmentIndexes.Add(index);
        MoveNextCharacter();
    }
}

public record ParserCharacter(char Content, Quadrilateral CharacterPosition);

/*
 * A user token found in page text: its name, its value (null for split and delete tokens) and the
 * text fragments that its characters lie in.
 */
using System.Collections.Generic;

namespace taldario.PDFCreator.Conversion.Processing.PdfToolsProcessing.PdfParser.UserTokenParser;

public record ParsedToken(string Name, string Value, List<TokenAffectedFragmentIndex> AffectedFragmentIndexes);

public record TokenAffectedFragmentIndex(int ElementIndex, int FragmentIndex);

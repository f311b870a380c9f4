/*
 * Scores how a typed search string matches an object definition's name, records the matched runs
 * as position and length pairs, and turns them into a paragraph with the matched parts in bold.
 * Matching is case-insensitive for the first run. Later runs may only start at an uppercase letter
 * or a digit, as in camel-case abbreviations. CompareTo ranks candidates for display, putting
 * matches at the start of the name first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlavik.Engine;

namespace Zenlavik.DataController
{
    /// <summary>
    /// One run of consecutive name characters that matched consecutive search characters.
    /// </summary>
    public class ObjectNameMatchGroup
    {
        /// <summary>
        /// MatchPosition is an absolute index into Item.Name, even when matching began at a later
        /// startingPos. MatchLength is the number of characters in the run.
        /// </summary>
        public int MatchPosition;
        public int MatchLength;

        public ObjectNameMatchGroup(int matchPosition, int matchLength)
        {
            MatchPosition = matchPosition;
            MatchLength = matchLength;
        }
    }

    public class ObjectNameMatch : IComparable<ObjectNameMatch>
    {
        public bool FirstMatchingCharacterCapitalized;
        /// <summary>
        /// This is the number of search characters matched. It can be less than the search length
        /// when the rest of the search string found no place in the name.
        /// </summary>
        public int MatchCount => MatchGroups.Sum(gr => gr.MatchLength);

        public List<ObjectNameMatchGroup> MatchGroups = new List<ObjectNameMatchGroup>();

        public ObjectDefinitionTypeList Item;

        /// <summary>
        /// Worked example: search "fb" against name "FooBar" gives the group (0,1) from 'F', then
        /// the uppercase 'B' gives (3,1). Search "ar" against the same name gives a single group
        /// (4,2) at a lowercase start.
        /// </summary>
        public ObjectNameMatch(string searchString, ObjectDefinitionTypeList item, int startingPos)
        {
            Item = item;
            string name = item.Name;
            int searchPosition = 0;
            int namePosition = startingPos;

            bool firstMatchingCharacter = true;

            bool hasAFirstCharacterMatch = false;		// Indicates if it has found the first character of a match already
            // The loop ends when either the search string or the name runs out, so any unmatched
            // remainder is simply dropped.
            while (searchPosition < searchString.Length && namePosition < name.Length)
            {
                // Until the first run is found this test is case-insensitive on any character.
                // After that it accepts only an uppercase letter or digit in the name.
                if (CharacterMatches(name[namePosition], searchString[searchPosition], hasAFirstCharacterMatch))
                {
                    int startingNamePosition = 0;
                    if (!firstMatchingCharacter && !IsUpperCase(name[namePosition]) && !IsNumber(name[namePosition]))
                    {
                        namePosition++;
                    }
                    else
                    {
                        startingNamePosition = namePosition;
                        if (firstMatchingCharacter)
                        {
                            FirstMatchingCharacterCapitalized = IsUpperCase(name[startingNamePosition]);
                            firstMatchingCharacter = false;
                            hasAFirstCharacterMatch = true;
                        }

                        // Inside a run, characters are compared case-insensitively, so "foob"
                        // against "FooBar" extends the first run to (0,4).
                        while (searchPosition < searchString.Length && namePosition < name.Length &&
                               CharacterMatches(name[namePosition], searchString[searchPosition], false))
                        {
                            namePosition++;
                            searchPosition++;
                        }
                        MatchGroups.Add(new ObjectNameMatchGroup(startingNamePosition, namePosition - startingNamePosition));
                        // When the first matched name character is not uppercase, only that single
                        // run is kept and scanning stops.
                        if (!FirstMatchingCharacterCapitalized)
                            break;
                    }
                }
                else
                {
                    namePosition++;
                }
            }
        }

        public MathOnlyObj BuildBoldedNameExpression()
        {
            // Groups are in increasing, non-overlapping order, which is how the constructor adds
            // them. That order lets this loop walk the name once from left to right.
            if (MatchGroups.Count > 0)
            {
                MathOnlyObj paragraph = new MathOnlyObj(NamesRegions.Paragraph);

                string name = Item.Name;
                int nameStartPosition = 0;
                foreach (ObjectNameMatchGroup gr in MatchGroups)
                {
                    if (nameStartPosition < gr.MatchPosition)
                    {
                        // This emits the unmatched text between the previous run and this one.
                        MathOnlyObj nonmatchText = MathCommon.NewText(name.Substring(nameStartPosition, gr.MatchPosition - nameStartPosition));
                        paragraph.Add(nonmatchText);
                        nameStartPosition = gr.MatchPosition;
                    }

                    MathOnlyObj text = MathCommon.NewText(name.Substring(nameStartPosition, gr.MatchLength));
                    MathOnlyObj boldProperty = new MathOnlyObj(NamesStyleSheets.FontWeight)
                    {
                        new MathOnlyObj(NamesStyleSheets.Bold),
                    };
                    // Each run becomes a text node carrying a font-weight bold setting. For the
                    // "FooBar" and "fb" example this gives bold "F", plain "oo", bold "B", plain
                    // "ar".
                    text.Properties.Add(new SettingProperty(boldProperty));
                    paragraph.Add(text);

                    nameStartPosition = gr.MatchPosition + gr.MatchLength;
                }

                if (nameStartPosition < name.Length)
                {
                    MathOnlyObj nonmatchText = MathCommon.NewText(name.Substring(nameStartPosition, name.Length - nameStartPosition));
                    paragraph.Add(nonmatchText);
                }

                return paragraph;
            }

            // With no match groups, the whole name is returned as plain text without a paragraph
            // wrapper.
            return MathCommon.NewText(Item.Name);
        }

        private bool IsUpperCase(char ch)
        {
            return (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.UppercaseLetter);
        }

        private bool IsNumber(char ch)
        {
            return (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.DecimalDigitNumber);
        }

        // calling _capsOnly_ with true means match Uppercase letters and numbers
        // calling capsOnly with false means match every character
        private bool CharacterMatches(char nameChar, char searchChar, bool capsOnly)
        {
            // The search character is lowercased first. The uppercase branch therefore compares
            // against its uppercase form, and the digit branch compares the characters directly.
            searchChar = char.ToLower(searchChar);
            if (capsOnly)
            {
                if (IsUpperCase(nameChar) && nameChar == char.ToUpper(searchChar))
                {
                    return true;
                }
                if (IsNumber(nameChar) && nameChar == searchChar)
                {
                    return true;
                }
            }
            else
            {
                if (searchChar == char.ToLower(nameChar))
                {
                    return true;
                }
            }
            return false;
        }

        // 1. Place Started names before others
        // 2. Place Started further along in words above ones matching later in words
        // 3. Break ties with capital letters
        // 3. string compare for ties
        public int CompareTo(ObjectNameMatch other)
        {
            // A negative result sorts this match before other, and a null other sorts after this
            // one.
            if (other == null)
                return 1;

            // The rank checks need both sides to have groups. Otherwise the comparison falls
            // through to the name compare at the end.
            if (MatchGroups.Count > 0 && other.MatchGroups.Count > 0)
            {
                ObjectNameMatchGroup firstGroup1 = MatchGroups[0];
                ObjectNameMatchGroup firstGroup2 = other.MatchGroups[0];
                if (firstGroup1.MatchPosition == 0 && firstGroup2.MatchPosition > 0)
                {
                    return -1;
                }
                if (firstGroup2.MatchPosition == 0 && firstGroup1.MatchPosition > 0)
                {
                    return 1;
                }
                if (firstGroup1.MatchPosition == 0 && firstGroup2.MatchPosition == 0)
                {
                    // When both matches begin at position 0, the longer first run ranks higher, so
                    // "Foo" matching "foo" outranks "Fox" matching only "fo".
                    if (firstGroup1.MatchLength > firstGroup2.MatchLength)
                    {
                        return -1;
                    }
                    if (firstGroup2.MatchLength > firstGroup1.MatchLength)
                    {
                        return 1;
                    }
                    return String.Compare(Item.Name, other.Item.Name);
                }

                if (FirstMatchingCharacterCapitalized && !other.FirstMatchingCharacterCapitalized)
                {
                    return -1;
                }
                if (other.FirstMatchingCharacterCapitalized && !FirstMatchingCharacterCapitalized)
                {
                    return 1;
                }
            }

            // String.Compare is culture-sensitive here. It is the final tie-breaker and also
            // handles any pair where either side has no groups.
            return String.Compare(Item.Name, other.Item.Name);
        }

        public override string ToString()
        {
            string result = "ObjectNameMatch - " + Item.Name;
            return result;
        }
    }
}

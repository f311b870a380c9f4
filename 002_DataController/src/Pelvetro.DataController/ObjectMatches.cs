/*
 * Matches a typed search string against an object list's name, ranks the matches and builds a
 * display of the name with the matched parts in bold. The ObjectNameMatch constructor walks the
 * name and records runs of matched characters as position/length groups. CompareTo orders matches
 * for a result list. BuildBoldedNameExpression splits the name at the group borders into plain and
 * bold text pieces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pelvetro.VisualDisplay;
using Pelvetro.Engine;

namespace Pelvetro.DataController;

/// <summary>
/// One run of matched characters: its start index in the name and the number of characters in it.
/// </summary>
public class ObjectNameMatchGroup
{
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
    /// <summary>
    /// Total matched characters over all groups, e.g. 3 for groups (0,1), (6,1) and (10,1).
    /// </summary>
    public int MatchCount => MatchGroups.Sum(gr => gr.MatchLength);

    public bool FirstMatchingCharacterCapitalized;

    public ObjectDefinitionTypeList Item;

    public List<ObjectNameMatchGroup> MatchGroups = new();

    /// <summary>
    /// The first match may be any character, compared without regard to case, and its run is
    /// extended case-insensitively. If that first character is lowercase, only that one run is
    /// kept. If it is uppercase, later runs must start at an uppercase letter or digit. For
    /// example, "onm" against "ObjectNameMatch" gives groups (0,1), (6,1), (10,1), while "bj"
    /// against "ObjectName" gives only (1,2). Search characters left unmatched at the end of the
    /// name do not void the groups already found.
    /// </summary>
    public ObjectNameMatch(string searchString, ObjectDefinitionTypeList item, int startingPos)
    {
        Item = item;
        string name = item.Name;

        int searchPos = 0;
        int namePos = startingPos;

        bool capsOnly = true;
        bool matchCapsFirstCharacter = false;

        while (searchPos < searchString.Length && namePos < name.Length)
        {
            if (CharacterMatches(name[namePos], searchString[searchPos], matchCapsFirstCharacter))
            {
                // After the first run, matchCapsFirstCharacter is true, so CharacterMatches has
                // already limited a match to uppercase letters and digits.
                if (capsOnly || (IsUpperCase(name[namePos]) || IsNumber(name[namePos])))
                {
                    int matchStartPos = namePos;
                    if (capsOnly)
                    {
                        FirstMatchingCharacterCapitalized = IsUpperCase(name[matchStartPos]);
                        capsOnly = false;
                        matchCapsFirstCharacter = true;
                    }

                    while (searchPos < searchString.Length && namePos < name.Length &&
                         CharacterMatches(name[namePos], searchString[searchPos], false))
                    {
                        namePos++;
                        searchPos++;
                    }

                    ObjectNameMatchGroup group = new(matchStartPos, namePos - matchStartPos);
                    MatchGroups.Add(group);

                    // A match that begins inside a word in lowercase counts as a single contiguous
                    // run only.
                    if (!FirstMatchingCharacterCapitalized)
                        break;
                }
                else
                    namePos++;
            }
            else
                namePos++;
        }
    }

    /// <summary>
    /// Groups are in ascending, non-overlapping order, so lastPos never passes the next group. For
    /// example, groups (0,1) and (6,1) on "ObjectName" give bold "O", plain "bject", bold "N" and
    /// plain "ame". With no groups, the result is the whole name as plain text.
    /// </summary>
    public MathOnlyObj BuildBoldedNameExpression()
    {
        if (MatchGroups.Count > 0)
        {
            MathOnlyObj newObj = new(NamesRegions.Paragraph);
            string name = Item.Name;
            int lastPos = 0;

            foreach (ObjectNameMatchGroup group in MatchGroups)
            {
                if (lastPos < group.MatchPosition)
                {
                    MathOnlyObj txtNoMatch = MathCommon.NewText(name.Substring(lastPos, group.MatchPosition - lastPos));
                    newObj.Add(txtNoMatch);
                    lastPos = group.MatchPosition;
                }

                MathOnlyObj txtMatch = MathCommon.NewText(name.Substring(lastPos, group.MatchLength));
                MathOnlyObj weightProperty = new(NamesStyleSheets.FontWeight) { new MathOnlyObj(NamesStyleSheets.Bold) };
                txtMatch.Properties.Add(new SettingProperty(weightProperty));
                newObj.Add(txtMatch);
                lastPos = group.MatchPosition + group.MatchLength;
            }

            if (lastPos < name.Length)
            {
                MathOnlyObj txtNoMatch = MathCommon.NewText(name.Substring(lastPos, name.Length - lastPos));
                newObj.Add(txtNoMatch);
            }

            return newObj;
        }
        else
            return MathCommon.NewText(Item.Name);
    }

    bool IsUpperCase(char ch)
    {
        return CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.UppercaseLetter;
    }

    bool IsNumber(char ch)
    {
        return CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.DecimalDigitNumber;
    }

    /// <summary>
    /// The search character is lowercased first. In caps mode, a name character matches only if it
    /// is an uppercase letter equal to the uppercased search character, or an equal digit.
    /// Otherwise the comparison ignores case.
    /// </summary>
    bool CharacterMatches(char nameChar, char searchChar, bool capsOnly)
    {
        searchChar = char.ToLower(searchChar);

        if (capsOnly)
        {
            if (IsUpperCase(nameChar) && nameChar == char.ToUpper(searchChar))
                return true;
            if (IsNumber(nameChar) && nameChar == searchChar)
                return true;
        }
        else
        {
            if (searchChar == char.ToLower(nameChar))
                return true;
        }
        return false;
    }

    /// <summary>
    /// A negative result sorts this match first. A first group at position 0 beats one further in,
    /// and between two at 0 the longer first run wins. When neither starts at 0, a capitalized
    /// first match wins. Every other tie, and any case where either side has no groups, falls back
    /// to string.Compare on the names.
    /// </summary>
    public int CompareTo(ObjectNameMatch other)
    {
        if (other == null)
            return 1;

        if (MatchGroups.Count > 0 && other.MatchGroups.Count > 0)
        {
            ObjectNameMatchGroup group = MatchGroups[0];
            ObjectNameMatchGroup otherGroup = other.MatchGroups[0];

            if (group.MatchPosition == 0 && otherGroup.MatchPosition > 0)
                return -1;
            else if (otherGroup.MatchPosition == 0 && group.MatchPosition > 0)
                return 1;
            else if (group.MatchPosition == 0 && otherGroup.MatchPosition == 0)
            {
                if (group.MatchLength > otherGroup.MatchLength)
                    return -1;
                else if (otherGroup.MatchLength > group.MatchLength)
                    return 1;
                else
                    return string.Compare(Item.Name, other.Item.Name);
            }
            else
            {
                if (FirstMatchingCharacterCapitalized && !other.FirstMatchingCharacterCapitalized)
                    return -1;
                else if (other.FirstMatchingCharacterCapitalized && !FirstMatchingCharacterCapitalized)
                    return 1;
            }
        }
        return string.Compare(Item.Name, other.Item.Name);
    }

    public override string ToString()
    {
        return "ObjectNameMatch - " + Item.Name;
    }
}

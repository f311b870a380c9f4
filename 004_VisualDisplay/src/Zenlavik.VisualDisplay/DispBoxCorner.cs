/*
 * Eleven identifiers for reference points on a display box; SymVisualBase passes TL to seed a
 * visual's starting translation.
 */
namespace Zenlavik.VisualDisplay;

public enum DispBoxCorner
{
    TL, TM, TR, ML, MM, MR, BL, BM, BR, CL, CR
}

/// <summary>
/// The nine tile faces, in order; FaBlock.SetType keeps a type within Type1..Type9.
/// </summary>
public enum FaBlockType
{
    Type1,
    Type2,
    Type3,
    Type4,
    Type5,
    Type6,
    Type7,
    Type8,
    Type9
}

/*
 * Builds a "(555) 555-5555" mask as digits are typed. Non-digits are rejected with char 0. Each
 * digit is appended together with any bracket, space or dash that belongs at the current text
 * length, and the caret is moved past what was added.
 */
using System;
using UnityEngine;



namespace TMPro
{
    [Serializable]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {

        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log("Trying to validate...");
            if (ch < '0' || ch > '9')
                return (char)0;

            // Only the original length matters: the loop visits every case from 0 to length, but
            // text changes only in the case equal to length, and pos keeps the value set by that
            // last case.
            int length = text.Length;

            for (int i = 0; i < length + 1; i++)
            {
                switch (i)
                {
                    // Empty text: a digit '5' becomes "(5" with the caret at 2.
                    case 0:
                        if (i == length)
                            text = "(" + ch;
                        pos = 2;
                        break;
                    case 1:
                        if (i == length)
                            text += ch;
                        pos = 2;
                        break;
                    case 2:
                        if (i == length)
                            text += ch;
                        pos = 3;
                        break;
                    // Length 3, e.g. "(55": the third area-code digit closes the bracket, giving
                    // "(555) " with the caret at 6.
                    case 3:
                        if (i == length)
                            text += ch + ") ";
                        pos = 6;
                        break;
                    // Lengths 4 and 5 cover text that stops before the ") " separator, so the
                    // missing punctuation is written ahead of the digit.
                    case 4:
                        if (i == length)
                            text += ") " + ch;
                        pos = 7;
                        break;
                    case 5:
                        if (i == length)
                            text += " " + ch;
                        pos = 7;
                        break;
                    case 6:
                        if (i == length)
                            text += ch;
                        pos = 7;
                        break;
                    case 7:
                        if (i == length)
                            text += ch;
                        pos = 8;
                        break;
                    // Length 8, "(555) 55", becomes "(555) 555-" with the caret at 10; case 9 adds
                    // the dash before the digit when it is absent.
                    case 8:
                        if (i == length)
                            text += ch + "-";
                        pos = 10;
                        break;
                    case 9:
                        if (i == length)
                            text += "-" + ch;
                        pos = 11;
                        break;
                    case 10:
                        if (i == length)
                            text += ch;
                        pos = 11;
                        break;
                    case 11:
                        if (i == length)
                            text += ch;
                        pos = 12;
                        break;
                    case 12:
                        if (i == length)
                            text += ch;
                        pos = 13;
                        break;
                    case 13:
                        if (i == length)
                            text += ch;
                        pos = 14;
                        break;
                    // At length 14 or more the text is left unchanged, the caret ends at 14 from
                    // case 13, and the digit is still returned.
                    default:
                        break;
                }
            }

            return ch;
        }
    }
}

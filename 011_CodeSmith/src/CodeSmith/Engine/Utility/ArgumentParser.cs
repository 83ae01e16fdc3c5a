using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CodeSmith.Engine.Utility;

/// <summary>
/// Takes a string, and parses it into an array of seperate values, using the standard windows quotation rules
/// for delimiting elements of the string
/// </summary>
public class ArgumentParser
{
    /// <summary>
    /// Converts some user text input separated by quotes and spaces into an arguement array
    /// </summary>
    /// <param name="input">a list of items seperated by spaces and quoted to escape spaces or quotes. You can escape a quote by including it if a quoted segment ("" = ")</param>
    public static string[] ParserArguments(string input)
    {
        // Null or empty input returns null, not an empty array.
        if (string.IsNullOrEmpty(input))
        {
            return null;
        }

        List<string> list = new List<string>();
        bool inQuotes = false;
        StringBuilder currentItem = new StringBuilder();

        // iterate through the input string
        for (int i = 0; i < input.Length; i++)
        {
            char currentChar = input[i];

            // ignore all control characters (eg. enter)
            if (char.IsControl(currentChar))
                continue;

            // detect double quotes which represent an escaped quote if within a quoted segment
            if (currentChar == '"')
            {
                // Past the end, a space stands in for the next character, so a trailing quote only
                // toggles quoting.
                char nextCharValue = (i < input.Length - 1 ? input[i + 1] : ' ');
                if (nextCharValue == '"')
                {
                    // A doubled quote appends one quote whether or not quoting is active. For
                    // example, a""b yields a"b.
                    i++;
                }
                else
                {
                    inQuotes = !inQuotes;
                    continue;
                }
            }

            // Every unquoted space ends an item, so "a  b" yields "a", "", "b". An unclosed quote
            // keeps the rest of the input in one item.
            if ((currentChar == ' ') && (!inQuotes))
            {
                // add the item and reset the tracker
                list.Add(currentItem.ToString());
                currentItem.Length = 0;
            }
            else
            {
                // add the item to the current tracker
                currentItem.Append(currentChar);
            }
        }

        // An empty final item is dropped, so a trailing space adds nothing.
        if (currentItem.Length != 0)
            list.Add(currentItem.ToString());

        // return the array of items
        string[] myItems = new string[list.Count];
        list.CopyTo(myItems);
        return myItems;
    }
}

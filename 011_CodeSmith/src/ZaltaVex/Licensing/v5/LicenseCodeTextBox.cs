/*
 * Masked text box where mask character 'C' accepts only characters from CharacterSet, and other
 * mask characters go to the base parser. An upper-cased copy of the set is cached on first use and
 * cleared whenever the set changes.
 */
using System;
using System.Windows.Forms;

namespace ZaltaVex.Licensing.v5
{
    [Serializable]
    class LicenseCodeTextBox : PromptMaskedEdit
    {
        private string _characterSet;
        private string _characterSetUpper;

        public LicenseCodeTextBox()
        {
        }

        public string CharacterSet
        {
            get { return _characterSet; }
            set 
            { 
                _characterSet = value;
                // Cleared so the next upper-case check rebuilds the cache from the new set instead
                // of using a stale copy.
                _characterSetUpper = null;
            }
        }

        internal override IsValidCharDelegate ParseMaskCharacter(char c, int position)
        {
            if (c == 'C')
                return IsValidCharacter;
            return base.ParseMaskCharacter(c, position);
        }

        private bool IsValidCharacter(ref char c, CharacterCasing casing)
        {
            if (_characterSet == null)
                return false;

            if (casing == CharacterCasing.Upper)
            {
                char upper = char.ToUpper(c);
                if (_characterSetUpper == null)
                    _characterSetUpper = _characterSet.ToUpper();
                // Matches either the typed character or its upper form. For example, 'a' against
                // set "AB" matches through 'A' and is stored as 'A'.
                if (_characterSetUpper.IndexOf(c) != -1 || _characterSetUpper.IndexOf(upper) != -1)
                {
                    c = upper;
                    return true;
                }
                return false;
            }

            return _characterSet.IndexOf(c) != -1;
        }
    }
}

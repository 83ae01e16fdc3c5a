/*
 * A masked edit box whose 'C' mask positions accept only characters from the CharacterSet string,
 * while every other mask character uses the base validator. Under upper casing, input is matched
 * case-insensitively and stored in upper case.
 */
using System;
using System.Windows.Forms;

namespace CodeSmith.Engine.Licensing
{
  [Serializable]
  internal class LicenseCodeTextBox : PromptMaskedEdit
  {
    private string _characterSet;
    /// <summary>
    /// Lazily built upper-case copy of the set, filled in IsValidChar; the CharacterSet setter
    /// clears it so an old copy is never matched.
    /// </summary>
    private string _characterSetUpper;

    public LicenseCodeTextBox()
    {
    }

    public string CharacterSet
    {
      get
      {
        return this._characterSet;
      }
      set
      {
        this._characterSet = value;
        this._characterSetUpper = null;
      }
    }

    internal override PromptMaskedEdit.IsValidCharDelegate GetCharValidator(char maskChar, int position)
    {
      if (maskChar == 'C')
        return new PromptMaskedEdit.IsValidCharDelegate(this.IsValidChar);
      return base.GetCharValidator(maskChar, position);
    }

    /// <summary>
    /// With no set assigned, every character is rejected. Example: set "abc", casing Upper, input
    /// 'b' gives the upper set "ABC"; 'b' is absent but 'B' is found, so value becomes 'B' and true
    /// is returned. Under other casings, only an exact-case match passes.
    /// </summary>
    private bool IsValidChar(ref char value, CharacterCasing casing)
    {
      if (this._characterSet == null)
        return false;
      if (casing == CharacterCasing.Upper)
      {
        char upper = char.ToUpper(value);
        if (this._characterSetUpper == null)
          this._characterSetUpper = this._characterSet.ToUpper();
        if (this._characterSetUpper.IndexOf(value) == -1 && this._characterSetUpper.IndexOf(upper) == -1)
          return false;
        value = upper;
        return true;
      }
      return this._characterSet.IndexOf(value) != -1;
    }
  }
}

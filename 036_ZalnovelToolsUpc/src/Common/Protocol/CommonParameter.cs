/*
 * Serializable base for a command parameter: a name, a string value, and length rules. Copy lets
 * the subclass create the right concrete type and then copies the shared fields into it. ToBytes
 * encodes the value as ASCII, optionally followed by an escape byte. CorrectAfterInput trims or
 * zero-pads the value to obey the length rule.
 */
using System;
using System.Runtime.Serialization;

namespace Zalnovel.Tools.Upc.Common.Protocol
{
  [DataContract(Name = "Parameter", Namespace = "http://www.eldavel.ru")]
  public abstract class CommonParameter : IProtocolParameter
  {
    [DataMember]
    public string Name = "";
    [DataMember]
    public string Value = "";
    [DataMember]
    public ParameterLengthType LengthType;
    [DataMember]
    public bool EscapeSymbol = false;
    [DataMember]
    public bool Enabled = true;
    [DataMember]
    public int LengthValue = 1;
    
    protected CommonParameter()
    {
    }

    /// <summary>
    /// Each subclass returns a new instance of its own type; Copy then fills in the base fields.
    /// </summary>
    protected abstract CommonParameter CreateCopy();

    public CommonParameter Copy()
    {
      var cp = CreateCopy();
      Copy(cp);
      return cp;
    }

    private void Copy(CommonParameter dest)
    {
      dest.Enabled = Enabled;
      dest.EscapeSymbol = EscapeSymbol;
      dest.Value = Value;
      dest.Name = Name;
      dest.LengthType = LengthType;
      dest.LengthValue = LengthValue;
    }

    /// <summary>
    /// Byte length of ToBytes output for ASCII values: the value's length plus one when
    /// EscapeSymbol adds 0x1B. The setter ignores writes.
    /// </summary>
    public int Length
    {
      get { return Value.Length + (EscapeSymbol ? 1 : 0); }
      set { }
    }

    public virtual byte[] ToBytes()
    {
      // ASCII encoding replaces characters outside ASCII with '?'.
      var res = System.Text.Encoding.ASCII.GetBytes(Value);
      if (!EscapeSymbol) return res;

      Array.Resize(ref res, res.Length + 1);
      // 0x1B is the same byte as the transports' ESC.
      res[res.Length - 1] = 0x1B;

      return res;
    }

    #region IProtocolParameter
    public string ParameterName
    {
      get { return Name; }
      set { Name = value; }
    }

    public string ParameterValue
    {
      get { return Value; }
      set { Value = value; }
    }

    /// <summary>
    /// Returns true when it changed Value. With Max or Fixed and LengthValue 4, "123456" becomes
    /// "1234". With Fixed and LengthValue 4, "12" becomes "0012". Any never changes the value.
    /// </summary>
    public bool CorrectAfterInput()
    {
      if (LengthType != ParameterLengthType.Any && (Value.Length > LengthValue))
      {
        Value = Value.Substring(0, LengthValue);
        return true;
      }
      if (LengthType == ParameterLengthType.Fixed && (Value.Length < LengthValue))
      {
        Value = Value.PadLeft(LengthValue, '0');
        return true;
      }
      return false;
    }

    public int LengthLimit
    {
      get { return LengthValue; }
      set { LengthValue = value; }
    }

    public ParameterLengthType LengthLimitType
    {
      get { return LengthType; }
      set { LengthType = value; }
    }
    #endregion
  }
}

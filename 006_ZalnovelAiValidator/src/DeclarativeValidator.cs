/*
 * Checks a parsed meta-text tree against rules read from an embedded resource and sends what it
 * finds to a logging stream. ValidateRoot passes the pattern's "Structure" node and the tree to
 * the inherited Check, between the BeforeCheck and AfterCheck hooks that subclasses may override.
 * When the base asks for a named handler, handlers added through AddValueValidationHandler are
 * tried first, and any other name goes to the base. Error texts come from an IMessageDecoder,
 * either passed in or built from a second resource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Zalnovel.Diagnostics;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Ai;

namespace Zalnovel.Ai.Validator
{
  public class DeclarativeValidator : PatternValidator
  {
    private readonly IMessageDecoder FDecoder;
    private readonly MetaTextLine FPattern;
    public string FileName { get; set; }


    public DeclarativeValidator(Assembly assembly, string patternName, IMessageDecoder decoder)
    {
      FPattern = GetDescriptor(assembly, patternName);
      FDecoder = decoder;
    }


    public DeclarativeValidator(Assembly assembly, string patternName, string messages)
    {
      FPattern = GetDescriptor(assembly, patternName);
      FDecoder = new MessagesDecoder(assembly, messages);
    }

    public override string GetErrorText(string kind, string code)
    {
      return FDecoder.FormatMessage(kind, code);
    }

    public void ValidateRoot(MetaTextLine root, IMetaTextLoggingStream reporter)
    {
      BeforeCheck(reporter);
      Check(FPattern.QueryNode("Structure"), root, reporter);
      AfterCheck(reporter);
    }

    protected virtual void BeforeCheck(IMetaTextLoggingStream reporter)
    {
    }

    protected virtual void AfterCheck(IMetaTextLoggingStream reporter)
    {
    }


    public static MetaTextLine GetDescriptor(Assembly assembly, string resource)
    {
      using (Stream stream = assembly.GetManifestResourceStream(resource))
      {
        // A missing resource gives an empty line instead of null, so callers always get a line to
        // query.
        if (stream == null) return new MetaTextLine(0, "");
        // The resource text is read as Windows code page 1251, not UTF-8.
        using (var sr = new StreamReader(stream, System.Text.Encoding.GetEncoding(1251)))
        {
          string s = sr.ReadToEnd();

          return MetaTextParser.Parse(s, Terminator.Instance);
        }
      }
    }



    private readonly Dictionary<string, Func<MetaTextLine, MetaTextSelectionMode, IMetaTextLoggingStream, bool>> FValueValidationFunctions =
      new Dictionary<string, Func<MetaTextLine, MetaTextSelectionMode, IMetaTextLoggingStream, bool>>();



    public void AddValueValidationHandler(string handler, Func<MetaTextLine, MetaTextSelectionMode, IMetaTextLoggingStream, bool> f)
    {
      // Dictionary.Add throws on a name that is already registered, so each handler name can be
      // added only once.
      FValueValidationFunctions.Add(handler, f);
    }

    protected override bool CallHandler(string handler, MetaTextLine root, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
    {
      Func<MetaTextLine, MetaTextSelectionMode, IMetaTextLoggingStream, bool> f;
      if (FValueValidationFunctions.TryGetValue(handler, out f))
        return f(root, mode, reporter);

      return base.CallHandler(handler, root, mode, reporter);
    }

    public override IQuickFixAction GetQuickFix(string code, MetaTextLine root)
    {
      return QuickFixFactory.CreateQuickFix(code, root);
    }
  }
}

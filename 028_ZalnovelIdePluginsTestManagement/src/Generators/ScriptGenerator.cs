/*
 * Generates test-script stubs as .utx text files in code page 1251 for a command of a protocol.
 * Each stub is built from the message and answer descriptors that WorkspaceData returns for a
 * context. Each descriptor-based generator looks up "protocol.message" and returns without
 * touching the disk when it is missing. Otherwise it picks a path under the include directory, and
 * most of them delete any file already there. It then writes a header of parameter declarations
 * followed by numbered Receive/Send steps. The generators differ in the steps they emit and in how
 * they name the file, and two helpers write an empty procedure or configuration without deleting
 * anything first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.Generators
{
  /// <summary>
  /// Holds no state: every generator takes what it needs from its arguments and from WorkspaceData
  /// lookups, so the methods can be called in any order and independently of each other.
  /// </summary>
  public static class ScriptGenerator
  {
    /// <summary>
    /// File.Open with FileMode.CreateNew throws IOException when the file exists, so callers delete
    /// the target here first. A path with no file is left alone and nothing is thrown.
    /// </summary>
    internal static void ClearFile(string path)
    {
      if (File.Exists(path))
        File.Delete(path);
    }

    /// <summary>
    /// Создает заготовку процедуры проверки перехвата команды модулем
    /// </summary>
    /// <param name="context"></param>
    /// <param name="includeDir"></param>
    /// <param name="protocol"></param>
    /// <param name="message"></param>
    /// <param name="unit"></param>
    public static void CreateProcedure(string context, string includeDir,
      string protocol, string message, string unit)
    {
      // Descriptors are keyed as "protocol.message". For example, protocol "Net" and message
      // "Start" give the key "Net.Start".
      MessageDescriptor md = WorkspaceData.QueryMessageDescriptor(context,
        protocol + "." + message, String.Empty);

      // Without a command descriptor nothing can be described, so the method returns before any
      // file is deleted or created.
      if (md == null)
        return;

      // The reply is looked up under the command key plus "Answer", e.g. "Net.StartAnswer". It may
      // be null, and every later use in this method is guarded by a null check.
      MessageDescriptor mdAnswer = WorkspaceData.QueryAnswer(context,
        protocol + "." + message + "Answer", String.Empty);

      // The procedure name and the file name share the same base, so the Procedure line written
      // below always matches the file.
      string generatedProcedure = "Verify" + message;

      string generatedProcedurePath = includeDir + "\\" +
                                      generatedProcedure + ".utx";
      // An existing default file is kept. The stub then goes under a second name that puts
      // Refactor.NameOf(protocol) between "Verify" and the message, and any file already at that
      // second path is replaced.
      if (File.Exists(generatedProcedurePath))
      {
        generatedProcedure = "Verify" + Refactor.NameOf(protocol) + message;

        generatedProcedurePath = includeDir + "\\" + generatedProcedure + ".utx";
      }

      // With no answer and fewer than four command arguments, the stub is skipped. This check runs
      // before ClearFile, so nothing is deleted in that case. A command with three arguments and
      // no answer returns here, while one with four arguments still gets a stub containing only
      // step 10.
      if ((mdAnswer == null) &
        (md.Arguments.Count < 4))
        return; // Заготовка не требуется

      ClearFile(generatedProcedurePath);

      // CreateNew depends on the ClearFile call just above. The using block disposes the writer,
      // which flushes and closes the file even if a write throws.
      using (TextWriter writer = new
           StreamWriter(File.Open(generatedProcedurePath, FileMode.CreateNew),
           Encoding.GetEncoding(1251)))
      {
        writer.WriteLine("Goal:");
        writer.WriteLine("  Обеспечивает перехват команды " + md.Name);
        writer.WriteLine("Procedure: " + generatedProcedure);
        writer.WriteLine("  Unit    | Тестируемый модуль");
        // Generation is declared with the command's generation as its value, and the script refers
        // to it as <Generation>.
        writer.WriteLine("  Generation : " + md.Generation);
        // The unit argument itself becomes a parameter name. The script uses it as <unit> for the
        // target of the intercepted command and again in the reply step.
        writer.WriteLine("  " + unit + " | Перехватываемый модуль " + protocol);

        // Collects the command's argument names, so answer arguments with the same name are not
        // declared twice in the header.
        List<string> initializedArgs = new List<string>();

        foreach (ArgumentDescriptor arg in md.Arguments)
        {
          writer.WriteLine("  " + arg.Name + " | " + arg.Description);
          initializedArgs.Add(arg.Name);
        }

        // An answer argument with a new name is declared as is. A name shared with the command is
        // declared again only when the types differ, as the name plus "Answer", and only if no
        // command argument already has that name. For example, a command Id and an answer Id of
        // different types add "IdAnswer | ...", while a same-typed Id adds nothing.
        if (mdAnswer != null)
          foreach (ArgumentDescriptor arg in mdAnswer.Arguments)
            if (!initializedArgs.Contains(arg.Name))
              writer.WriteLine("  " + arg.Name + " | " + arg.Description);
            else
            {
              // initializedArgs holds exactly the command's argument names, so arg.Name here is
              // always a name taken from md.Arguments.
              ArgumentDescriptor original = md.QueryArgument(arg.Name);
              if (original.Type != arg.Type)
              {
                if (!initializedArgs.Contains(arg.Name + "Answer"))
                  writer.WriteLine("  " + arg.Name + "Answer | " + arg.Description);
              }
            }

        // Step 10 waits for Unit to report Kernel.InterceptedMessage carrying this command
        // addressed to the unit parameter. Step 20 is written only when an answer descriptor
        // exists.
        writer.WriteLine("Script  ; Тело процедуры");
        writer.WriteLine("  10 : Receive <Unit>");
        writer.WriteLine("    Kernel.InterceptedMessage : 1");
        // Kind is matched against the full "protocol.message" key in angle brackets. Generation
        // and SourceId are bound to the Generation and Unit parameters.
        writer.WriteLine("      Message.Kind : <" + protocol + "." + message + ">");
        writer.WriteLine("      Message.Generation : <Generation>");
        writer.WriteLine("      Message.SourceId : <Unit>");
        writer.WriteLine("      Message.TargetId : <" + unit + ">");

        // One Message.<name> line per command argument, each bound to the header parameter of the
        // same name.
        foreach (ArgumentDescriptor arg in md.Arguments)
        {
          writer.WriteLine("      Message." + arg.Name + " : <" + arg.Name + ">");
        }

        if (mdAnswer != null)
        {
          writer.WriteLine("  20 : Send <Unit> : <" + unit + ">");
          // When the answer and command generations are equal, the reply reuses the <Generation>
          // parameter; otherwise the answer's own generation is written literally. Generations 2
          // and 2 give "<Generation>", while 2 and 3 give "3".
          if (mdAnswer.Generation == md.Generation) 
            writer.WriteLine("    " + protocol + "." + mdAnswer.Name + " : <Generation>");
          else
            writer.WriteLine("    " + protocol + "." +
              mdAnswer.Name + " : " + mdAnswer.Generation);
          // Applies the same rules as the header, so every placeholder has a declaration. A new
          // name, or a shared name of the same type, binds to <name>. A shared name of a different
          // type binds to <nameAnswer>.
          foreach (ArgumentDescriptor arg in mdAnswer.Arguments)
          {
            if (!initializedArgs.Contains(arg.Name))
            {
              writer.WriteLine("      " + arg.Name + " : <" + arg.Name + ">");
            }
            else
            {
              ArgumentDescriptor original = md.QueryArgument(arg.Name);
              // This is the same type comparison as in the header loop. If the two ever disagreed,
              // the script would reference a parameter that was never declared.
              if (original.Type != arg.Type)
                writer.WriteLine("      " + arg.Name + " : <" +
                                 arg.Name + "Answer>");
              else
                writer.WriteLine("      " + arg.Name + " : <" + arg.Name + ">");
            }
          }
        }
      }
    }

    /// <summary>
    /// Создает заготовку процедуры проверки смены модулем состояния в ответ
    /// на команду
    /// </summary>
    /// <param name="includeDir"></param>
    /// <param name="protocol"></param>
    /// <param name="message"></param>
    /// <param name="unit"></param>
    public static void CreateProcedureWithStateChange(string context,
      string includeDir, string protocol, string message, string unit)
    {

      MessageDescriptor md = WorkspaceData.QueryMessageDescriptor(context,
        protocol + "." + message, String.Empty);

      if (md == null)
        return;

      MessageDescriptor mdAnswer = WorkspaceData.QueryAnswer(context,
        protocol + "." + message + "Answer", String.Empty);

      // The default prefix is "Control", but the name used when that file already exists starts
      // with "Check" followed by Refactor.NameOf(protocol) and the message.
      string generatedProcedure = "Control" + message;

      string generatedProcedurePath = includeDir + "\\" +
                                       generatedProcedure + ".utx";

      if (File.Exists(generatedProcedurePath))
      {
        generatedProcedure = "Check" + Refactor.NameOf(protocol) + message;

        generatedProcedurePath = includeDir + "\\" + generatedProcedure + ".utx";
      }

      // Unlike CreateProcedure, there is no skip based on the answer or the argument count, so a
      // file is written whenever the command descriptor exists.
      ClearFile(generatedProcedurePath);

      using (TextWriter writer = new
        StreamWriter(File.Open(generatedProcedurePath, FileMode.CreateNew),
          Encoding.GetEncoding(1251)))
      {
        writer.WriteLine("Goal:");
        writer.WriteLine("  Обеспечивает перехват команды " + md.Name);
        writer.WriteLine("Procedure: " + generatedProcedure);
        writer.WriteLine("  Unit       | Тестируемый модуль");
        writer.WriteLine("  Generation : " + md.Generation);
        writer.WriteLine("  " + unit + " | Перехватываемый модуль " + protocol);
        // These four extra parameters exist only for the StateChanged step 20 below.
        writer.WriteLine("  Activator  | Активатор ");
        writer.WriteLine("  Machine    | Имя машины состояний");
        writer.WriteLine("  NewState   | Новое состояние");
        writer.WriteLine("  OldState   | Старое состояние");

        List<string> initializedArgs = new List<string>();

        foreach (ArgumentDescriptor arg in md.Arguments)
        {
          writer.WriteLine("  " + arg.Name + " | " + arg.Description);
          initializedArgs.Add(arg.Name);
        }

        // Shared names are never declared again here, even when their types differ. Such answer
        // arguments use the command argument's parameter.
        if (mdAnswer != null)
        {
          foreach (ArgumentDescriptor arg in mdAnswer.Arguments)
            if (!initializedArgs.Contains(arg.Name))
            {
              writer.WriteLine("  " + arg.Name + " | " + arg.Description);
            }
        }
        writer.WriteLine("Script  ; Тело процедуры");
        //Receive
        writer.WriteLine("  10 : Receive <Unit>");
        writer.WriteLine("    Kernel.InterceptedMessage : 1");
        writer.WriteLine("      Message.Kind : <" + protocol + "." + message + ">");
        writer.WriteLine("      Message.Generation : <Generation>");
        writer.WriteLine("      Message.SourceId : <Unit>");
        writer.WriteLine("      Message.TargetId : <" + unit + ">");

        foreach (ArgumentDescriptor arg in md.Arguments)
        {
          writer.WriteLine("      Message." + arg.Name + " : <" + arg.Name + ">");
        }

        // Step 20 expects a Kernel.StateChanged event from Unit after the intercepted command. Its
        // Event field is bound to <Activator> rather than to the command name.
        writer.WriteLine("  20 : Receive <Unit>");
        // Receive StateChanged
        writer.WriteLine("    Kernel.StateChanged : 1");
        writer.WriteLine("      Event : <Activator>");
        writer.WriteLine("      MachineName : <Machine>");
        writer.WriteLine("      NewState : <NewState>");
        writer.WriteLine("      OldState : <OldState>");
        // Step 30 is emitted only when an answer exists. Its generation follows the same
        // equal-or-literal rule as in CreateProcedure.
        if (mdAnswer != null)
        {
          //Send

          writer.WriteLine("  30 : Send <Unit> : <" + unit + ">");
          if (mdAnswer.Generation == md.Generation)
            writer.WriteLine("    " + protocol + "." + mdAnswer.Name + " : <Generation>");
          else
            writer.WriteLine("    " + protocol + "." +
              mdAnswer.Name + " : " + mdAnswer.Generation);
          // Every answer argument binds to <name>, including names shared with the command, with
          // no type comparison.
          foreach (ArgumentDescriptor arg in mdAnswer.Arguments)
          {
            writer.WriteLine("      " + arg.Name + " : <" + arg.Name + ">");
          }
        }
      }
    }

    /// <summary>
    /// Создает заготовку прямой процедуры проверки взаимодействия с
    /// работающей командой
    /// </summary>
    /// <param name="includeDir"></param>
    /// <param name="protocol"></param>
    /// <param name="message"></param>
    /// <param name="unit"></param>
    public static void CreateDirectProcedure(string context, string includeDir,
      string protocol, string message, string unit)
    {
      MessageDescriptor md = WorkspaceData.QueryMessageDescriptor(context,
        protocol + "." + message, String.Empty);

      if (md == null)
        return;

      MessageDescriptor mdAnswer = WorkspaceData.QueryAnswer(context,
        protocol + "." + message + "Answer", String.Empty);

      // There is no fallback name: the target is always includeDir\Check<message>.utx, and an
      // existing file there is deleted and rewritten.
      string generatedProcedure = includeDir + "\\Check" + message + ".utx";

      ClearFile(generatedProcedure);

      using (TextWriter writer = new
          StreamWriter(File.Open(generatedProcedure, FileMode.CreateNew),
          Encoding.GetEncoding(1251)))
      {
        writer.WriteLine("Goal:");
        writer.WriteLine("  Обеспечивает проверку работы команды " +
          md.Name + " (позитивный сценарий)");
        writer.WriteLine("Procedure: Check" + message);
        writer.WriteLine("  Unit    | Тестируемый модуль");
        // Machine defaults to the quoted unit string and Event defaults to "protocol.message".
        // This way step 3 matches a state change raised by this very command unless the caller
        // overrides them.
        writer.WriteLine("  Machine : \"" + unit + "\" | Имя машины состояний " +
                  protocol);
        writer.WriteLine("  OldState | Старое состояние машины"); 
        writer.WriteLine("  NewState | Новое состояние машины"); 
        writer.WriteLine("  Event : " + protocol + "." + message + 
          " | Событие, активировавшее StateChange"); 

        List<string> initializedArgs = new List<string>();

        // Header rule: command arguments first, then answer arguments whose names are not already
        // declared, with no type handling.
        foreach (ArgumentDescriptor arg in md.Arguments)
        {
          writer.WriteLine("  " + arg.Name + " | " + arg.Description);
          initializedArgs.Add(arg.Name);
        }

        if (mdAnswer != null)
          foreach (ArgumentDescriptor arg in mdAnswer.Arguments)
            if (!initializedArgs.Contains(arg.Name))
            {
              writer.WriteLine("  " + arg.Name + " | " + arg.Description);
            }

       
        
        // Step 1 sends the command to Unit, step 2 receives the reply only when an answer exists,
        // and step 3 receives Kernel.StateChanged. Step 3 keeps the number 3 even when step 2 is
        // left out.
        writer.WriteLine("Script  ; Тело процедуры");
        writer.WriteLine("  1 : Send <Unit>");
        // No Generation parameter is declared here, so the command's generation is written
        // literally; the reply in step 2 likewise uses its own literal generation.
        writer.WriteLine("    " + protocol + "." + message + " : " + md.Generation);
        
        foreach (ArgumentDescriptor arg in md.Arguments)
          writer.WriteLine("      " + arg.Name + " : <" + arg.Name + ">");
        
        if (mdAnswer != null)
        {
          writer.WriteLine("  2 : Receive <Unit> ");
          writer.WriteLine("    " + protocol + "." + mdAnswer.Name + " : " + mdAnswer.Generation);
          foreach (ArgumentDescriptor arg in mdAnswer.Arguments)
            writer.WriteLine("      " + arg.Name + " : <" + arg.Name + ">");
        }
       writer.WriteLine("  3 : Receive <Unit>");
       writer.WriteLine("    Kernel.StateChanged : 1     ; Событие, присылаемое в момент изменения состояния конечного автомата");
       writer.WriteLine("      MachineName : <Machine>   ; - Имя конечного автомата перешедшего в новое состояние");
       writer.WriteLine("      OldState : <OldState>     ; - Старое состояние машины"); 
       writer.WriteLine("      NewState : <NewState>     ; - Новое состояние машины"); 
       writer.WriteLine("      Event : <Event> ; - Событие, активировавшее переход"); 
      }
    }

    /// <summary>
    /// Создает заготовку процедуры проверки ретрансляции команды
    /// </summary>
    /// <param name="includeDir"></param>
    /// <param name="protocol"></param>
    /// <param name="message"></param>
    /// <param name="unit"></param>
    public static void CreateTranslationProcedure(string context,
      string includeDir,
      string protocol, string message, string unit)
    {
      // No answer is queried: a relay check needs only the command descriptor.
      MessageDescriptor md = WorkspaceData.QueryMessageDescriptor(context,
        protocol + "." + message, String.Empty);

      if (md == null)
        return;

      // The default name is "Check" + message + "Translation". If that file exists, the name gets
      // Refactor.NameOf(protocol) inserted after "Check", and the second path is overwritten.
      string generatedProcedure = "Check" + message + "Translation";

      string generatedProcedurePath = includeDir + "\\" + generatedProcedure + ".utx";

      if (File.Exists(generatedProcedurePath))
      {
        generatedProcedure = "Check" + Refactor.NameOf(protocol) + message + "Translation";

        generatedProcedurePath = includeDir + "\\" + generatedProcedure + ".utx";
      }

      ClearFile(generatedProcedurePath);

      using (TextWriter writer = new
          StreamWriter(File.Open(generatedProcedurePath, FileMode.CreateNew),
          Encoding.GetEncoding(1251)))
      {
        writer.WriteLine("Goal:");
        writer.WriteLine("  Обеспечивает проверку корректной ретрансляции команды " +
          md.Name + " модулем (позитивный сценарий)");
        writer.WriteLine("Procedure: " + generatedProcedure);
        writer.WriteLine("  Unit    | Тестируемый модуль");
        // Declares the unit argument as a parameter, because step 2 expects the relayed command to
        // target <unit>.
        writer.WriteLine("  " + unit + " | Перехватываемый модуль " + protocol);
        writer.WriteLine("  Machine : \"" + unit + "\" | Имя машины состояний " +
                  protocol);
        writer.WriteLine("  OldState | Старое состояние машины"); 
        writer.WriteLine("  NewState | Новое состояние машины"); 
        writer.WriteLine("  Event : " + protocol + "." + message + " | Событие, активировавшее StateChange"); 

        // Only command arguments are declared, so no duplicate tracking list is needed.
        foreach (ArgumentDescriptor arg in md.Arguments)
        {
          writer.WriteLine("  " + arg.Name + " | " + arg.Description);
        }

        writer.WriteLine("Script  ; Тело процедуры");
        // Step 1 sends the command to Unit. Step 2 expects Unit to report the same command, with
        // its literal generation, as an InterceptedMessage addressed to the unit, which shows it
        // was relayed. Step 3 expects the StateChanged event.
        writer.WriteLine("  1 : Send <Unit>");
        writer.WriteLine("    " + protocol + "." + message
          + " : " + md.Generation);

        foreach (ArgumentDescriptor arg in md.Arguments)
        {
          writer.WriteLine("      " + arg.Name + " : <" + arg.Name + ">");
        }

        writer.WriteLine("  2 : Receive <Unit> ");
        writer.WriteLine("    Kernel.InterceptedMessage : 1");
        writer.WriteLine("      Message.Kind : <" + protocol + "." + message + ">");
        writer.WriteLine("      Message.Generation : " + md.Generation);
        writer.WriteLine("      Message.SourceId : <Unit>");
        writer.WriteLine("      Message.TargetId : <" + unit + ">");
        foreach (ArgumentDescriptor arg in md.Arguments)
        {
          writer.WriteLine("      Message." + arg.Name + " : <" + arg.Name + ">");
        }
       writer.WriteLine("  3 : Receive <Unit>");
       writer.WriteLine("    Kernel.StateChanged : 1     ; Событие, присылаемое в момент изменения состояния конечного автомата");
       writer.WriteLine("      MachineName : <Machine>   ; - Имя конечного автомата перешедшего в новое состояние");
       writer.WriteLine("      OldState : <OldState>     ; - Старое состояние машины"); 
       writer.WriteLine("      NewState : <NewState>     ; - Новое состояние машины"); 
       writer.WriteLine("      Event : <Event> ; - Событие, активировавшее переход"); 
      }
    }

    /// <summary>
    /// Создает заготовку процедуры проверки корректного обработки команды
    /// без изменения состояния
    /// </summary>
    /// <param name="includeDir"></param>
    /// <param name="protocol"></param>
    /// <param name="message"></param>
    /// <param name="unit"></param>
    public static void CreateHandleProcedure(string context, 
      string includeDir,
      string protocol, string message, string unit)
    {
      MessageDescriptor md = WorkspaceData.QueryMessageDescriptor(context,
        protocol + "." + message, String.Empty);

      if (md == null)
        return;

      MessageDescriptor mdAnswer = WorkspaceData.QueryAnswer(context,
        protocol + "." + message + "Answer", String.Empty);

      // The default name is "Handle" + message, with Refactor.NameOf(protocol) inserted after
      // "Handle" when that file already exists.
      string generatedProcedure = "Handle" + message;

      string generatedProcedurePath = includeDir + "\\" +
                                      generatedProcedure + ".utx";
      if (File.Exists(generatedProcedurePath))
      {
        generatedProcedure = "Handle" + Refactor.NameOf(protocol) + message;

        generatedProcedurePath = includeDir + "\\" + generatedProcedure + ".utx";
      }

      ClearFile(generatedProcedurePath);

      using (TextWriter writer = new
          StreamWriter(File.Open(generatedProcedurePath, FileMode.CreateNew),
            Encoding.GetEncoding(1251)))
      {
        writer.WriteLine("Goal:");
        writer.WriteLine("  Обеспечивает проверку отправки модулем команды " +
          md.Name + " (позитивный сценарий)");
        writer.WriteLine("Procedure: " + generatedProcedure);
        writer.WriteLine("  Unit    | Тестируемый модуль");
        writer.WriteLine("  Machine : \"" + unit + "\" | Имя машины состояний " +
                  protocol);
        writer.WriteLine("  OldState | Старое состояние машины"); 
        writer.WriteLine("  NewState | Новое состояние машины"); 
        writer.WriteLine("  Event : " + protocol + "." + message + " | Событие, активировавшее StateChange"); 
        
        List<string> initializedArgs = new List<string>();

        foreach (ArgumentDescriptor arg in md.Arguments)
        {
          writer.WriteLine("  " + arg.Name + " | " + arg.Description);
          initializedArgs.Add(arg.Name);
        }

        if (mdAnswer != null)
          foreach (ArgumentDescriptor arg in mdAnswer.Arguments)
            if (!initializedArgs.Contains(arg.Name))
            {
              writer.WriteLine("  " + arg.Name + " | " + arg.Description);
            }

        writer.WriteLine("Script  ; Тело процедуры");
        // The direction is reversed from CreateDirectProcedure: step 1 receives the command from
        // Unit, and step 2 sends the reply to Unit when an answer exists.
        writer.WriteLine("  1 : Receive <Unit>");
       
        writer.WriteLine("    " + protocol + "." + message + " : " + md.Generation);
        foreach (ArgumentDescriptor arg in md.Arguments)
        {
          writer.WriteLine("      " + arg.Name + " : <" + arg.Name + ">");
        }

        if (mdAnswer != null)
        {
          writer.WriteLine("  2 : Send <Unit> ");
          writer.WriteLine("    " + protocol + "." + mdAnswer.Name + " : " + mdAnswer.Generation);
          foreach (ArgumentDescriptor arg in mdAnswer.Arguments)
          {
            writer.WriteLine("      " + arg.Name + " : <" + arg.Name + ">");
          }
        }
        // The StateChanged step is written whether or not a reply step was emitted.
        writer.WriteLine("  3 : Receive <Unit>");
        writer.WriteLine("    Kernel.StateChanged : 1     ; Событие, присылаемое в момент изменения состояния конечного автомата");
        writer.WriteLine("      MachineName : <Machine>   ; - Имя конечного автомата перешедшего в новое состояние");
        writer.WriteLine("      OldState : <OldState>     ; - Старое состояние машины"); 
        writer.WriteLine("      NewState : <NewState>     ; - Новое состояние машины"); 
        writer.WriteLine("      Event : <Event> ; - Событие, активировавшее переход"); 
      }
    }

    /// <summary>
    /// Writes a Template block that sends the command to Unit and receives its answer. It writes
    /// only when both descriptors exist, and names the file after the bare message.
    /// </summary>
    public static void CreateDirectTemplate(string context, string includeDir,
      string protocol, string message, string unit)
    {
      MessageDescriptor md = WorkspaceData.QueryMessageDescriptor(context,
        protocol + "." + message, String.Empty);

      if (md == null)
        return;

      MessageDescriptor mdAnswer = WorkspaceData.QueryAnswer(context,
        protocol + "." + message + "Answer", String.Empty);

      // Without an answer there is no step 2, so no template is written at all.
      if (mdAnswer == null)
        return;

      string fileName = includeDir + "\\" + message + ".utx";
      string procName = message;

      // The default path is used only when no file is there, so CreateNew needs no ClearFile on
      // it. Otherwise the name gets the last dotted part of the protocol as a prefix, and that
      // second path is cleared. For example, protocol "Sys.Net" and message "Start" give
      // NetStart.utx.
      if (File.Exists(fileName))
      {
        procName = GetProtocolLastPartName(protocol) + message;

        fileName = includeDir + "\\" + procName + ".utx";

        ClearFile(fileName);
      }

      using (TextWriter writer = new
          StreamWriter(File.Open(fileName, FileMode.CreateNew),
            Encoding.GetEncoding(1251)))
      {
        // The header is a single ';' comment line instead of a Goal section, and the body is
        // headed "Template" instead of "Script".
        writer.WriteLine("; Обеспечивает проверку работы команды " +
          md.Name + " (позитивный сценарий)");
        writer.WriteLine("Procedure: " + procName);
        writer.WriteLine("  Unit    | Исполняющий команду модуль");

        List<string> initializedArgs = new List<string>();

        foreach (ArgumentDescriptor arg in md.Arguments)
        {
          writer.WriteLine("  " + arg.Name + " | " + arg.Description);
          initializedArgs.Add(arg.Name);
        }

        // Answer arguments already declared as command arguments are skipped, so each name appears
        // once among the parameters.
        foreach (ArgumentDescriptor arg in mdAnswer.Arguments)
        {
          if (!initializedArgs.Contains(arg.Name))
          {
            writer.WriteLine("  " + arg.Name + " | " + arg.Description);
          }
        }

        writer.WriteLine("Template  ; Тело процедуры");
        writer.WriteLine("  1 : Send <Unit>");
        writer.WriteLine("    " + protocol + "." + message + " : " + md.Generation);

        foreach (ArgumentDescriptor arg in md.Arguments)
        {
          writer.WriteLine("      " + arg.Name + " : <" + arg.Name + ">");
        }

        writer.WriteLine("  2 : Receive <Unit> ");
        writer.WriteLine("    " + protocol + "." + mdAnswer.Name + " : " + mdAnswer.Generation);
        foreach (ArgumentDescriptor arg in mdAnswer.Arguments)
        {
          writer.WriteLine("      " + arg.Name + " : <" + arg.Name + ">");
        }
      }
    }

    /// <summary>
    /// Returns the text after the last dot, but only when that dot is not at index 0. "Sys.Net"
    /// gives "Net", while "Net" and ".Net" come back unchanged and "Sys." gives an empty string.
    /// </summary>
    private static string GetProtocolLastPartName(string protocol)
    {
      int i = protocol.LastIndexOf(".", StringComparison.Ordinal);
      return i > 0 ? protocol.Substring(i + 1) : protocol;
    }

    /// <summary>
    /// Negative-scenario variant of CreateProcedure: the reply is the protocol's Fail message, or
    /// its Error message when Fail is missing, instead of the command's answer.
    /// </summary>
    public static void CreateProcedureNegative(string context,
      string includeDir, string protocol, string message, string unit)
    {
      MessageDescriptor md = WorkspaceData.QueryMessageDescriptor(context,
        protocol + "." + message, String.Empty);

      if (md == null)
        return;

      // These lookups use QueryMessageDescriptor with protocol-level keys such as "Net.Fail", not
      // QueryAnswer. The "Net.Error" key is tried only when the Fail lookup returns null.
      MessageDescriptor mdAnswer = WorkspaceData.QueryMessageDescriptor(context,
        protocol + ".Fail", String.Empty) ??
                                   WorkspaceData.QueryMessageDescriptor(context,
                                     protocol + ".Error", String.Empty);

      // The default name is "Verify" + message + "Fail", with Refactor.NameOf(protocol) inserted
      // after "Verify" when that file already exists.
      string generatedProcedure = "Verify" + message + "Fail";

      string generatedProcedurePath = includeDir + "\\" +
                                      generatedProcedure + ".utx";
      if (File.Exists(generatedProcedurePath))
      {
        generatedProcedure = "Verify" + Refactor.NameOf(protocol) +
                             message + "Fail";

        generatedProcedurePath = includeDir + "\\" + generatedProcedure + ".utx";
      }

      // ClearFile runs before the reply check. When neither Fail nor Error is found, a file at the
      // chosen path is deleted and no new one is written.
      ClearFile(generatedProcedurePath);

      if (mdAnswer != null)
      {
        using (TextWriter writer = new
          StreamWriter(File.Open(generatedProcedurePath, FileMode.CreateNew),
            Encoding.GetEncoding(1251)))
        {
          writer.WriteLine("Goal:");
          writer.WriteLine("  Обеспечивает перехват команды " + md.Name + " (негативный сценарий)");
          writer.WriteLine("Procedure: " + generatedProcedure);
          writer.WriteLine("  Unit    | Тестируемый модуль");
          writer.WriteLine("  Generation : " + md.Generation);
          writer.WriteLine("  " + unit + " | Перехватываемый модуль " + protocol);

          List<string> initializedArgs = new List<string>();

          foreach (ArgumentDescriptor arg in md.Arguments)
          {
            writer.WriteLine("  " + arg.Name + " | " + arg.Description);
            initializedArgs.Add(arg.Name);
          }

          if (mdAnswer != null)
            foreach (ArgumentDescriptor arg in mdAnswer.Arguments)
              if (!initializedArgs.Contains(arg.Name))
              {
                writer.WriteLine("  " + arg.Name + " | " + arg.Description);
              }

          writer.WriteLine("Script  ; Тело процедуры");
          // Step 10 intercepts the command exactly as in CreateProcedure. Step 20 then sends the
          // Fail or Error message instead of a normal answer.
          writer.WriteLine("  10 : Receive <Unit>");
          writer.WriteLine("    Kernel.InterceptedMessage : 1");
          writer.WriteLine("      Message.Kind : <" + protocol + "." + message + ">");
          writer.WriteLine("      Message.Generation : <Generation>");
          writer.WriteLine("      Message.SourceId : <Unit>");
          writer.WriteLine("      Message.TargetId : <" + unit + ">");
          

          foreach (ArgumentDescriptor arg in md.Arguments)
          {
            writer.WriteLine("      Message." + arg.Name + " : <" + arg.Name + ">");
          }

          if (mdAnswer != null)
          {
            writer.WriteLine("  20 : Send <Unit> : <" + unit + ">");
            if (mdAnswer.Generation == md.Generation) 
              writer.WriteLine("    " + protocol + "." + mdAnswer.Name + " : <Generation>");
            else
              writer.WriteLine("    " + protocol + "." +
                 mdAnswer.Name + " : " + mdAnswer.Generation);
            // Every reply argument binds to <name>, with no type comparison against the command's
            // arguments.
            foreach (ArgumentDescriptor arg in mdAnswer.Arguments)
            {
              writer.WriteLine("      " + arg.Name + " : <" + arg.Name + ">");
            }
          }
        }
      }
    }

    /// <summary>
    /// Writes a generic empty procedure at root\name.utx. There is no ClearFile, so CreateNew
    /// throws IOException if that file exists, and a null parms throws when the loop starts.
    /// </summary>
    public static void CreateProcedure(string root,
      string name,
      IEnumerable<string> parms, string body = "")
    {
      string fileName = root + "\\" + name + ".utx";

      using (TextWriter writer = new
         StreamWriter(File.Open(fileName, FileMode.CreateNew),
           Encoding.GetEncoding(1251)))
      {
        writer.WriteLine("; Процедура " + name);
        writer.WriteLine("Name: " + name);
        writer.WriteLine("Goal:");
        writer.WriteLine("  Цель процедуры (кратко)");

        writer.WriteLine("Procedure: " + name);
        foreach (string parm in parms)
        {
          // Each parameter is declared with an empty value and a generic description that the
          // author of the script fills in.
          writer.WriteLine("  " + parm + " : | Параметр ");
        }
        writer.WriteLine("Script  ; Тело процедуры");
        // A non-empty body is written with Write, not WriteLine, so it must carry its own line
        // breaks. An empty or null body becomes the single blank step "01 : ".
        if (!String.IsNullOrEmpty(body))
          writer.Write(body);
        else
          writer.WriteLine("  01 : ");
      }
    }

    /// <summary>
    /// Создает файл конфигурации для тестирования заданной компоненты
    /// </summary>
    /// <param name="root"></param>
    /// <param name="product"></param>
    /// <param name="goal"></param>
    /// <returns></returns>
    internal static string CreateConfiguration(string root, string product, string goal)
    {
      // The returned path is root\product.goal.utx. For example, product "Core" and goal "Smoke"
      // give Core.Smoke.utx.
      string result = root + "\\" + product + "." + goal +
                      ".utx";

      // There is no ClearFile here, so an existing configuration file makes File.Open throw
      // IOException before anything is written.
      TextWriter
           writer = new
           StreamWriter(File.Open(result, FileMode.CreateNew),
             Encoding.GetEncoding(1251));
      // The try/finally disposes the writer, closing the file even when a write throws, with the
      // same effect as a using block.
      try
      {
        writer.WriteLine("; Конфигурация для тестирования продукта: " + product);
        writer.WriteLine("; Цель: " + goal);
        // Writes only the empty section headings, leaving the Files and Cards lists to be filled
        // in afterwards.
        writer.WriteLine("Configurations");
        writer.WriteLine("Files:");
        writer.WriteLine("Cards:");
      }
      finally
      {
        if (writer != null)
          ((IDisposable)writer).Dispose();
      }
      
      return result;
    }
  }
}

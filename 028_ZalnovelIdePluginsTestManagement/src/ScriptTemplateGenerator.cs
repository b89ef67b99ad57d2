/*
 * Generates the text files for a script-driven module test: a library of reusable procedures, a
 * default data block, and test skeletons built from a checklist tree of MetaTextLine nodes.
 * CreateProcedures and CreateData write fixed content into given folders, while the
 * Generate*Skeleton methods write one test file each from checklist text and the options chosen in
 * an AddAutomaticTest dialog. The skeletons call procedures by the names CreateProcedures writes
 * (InitializeUnit, StopUnit, StartCheckNegative) and use dataset keys that CreateData fills. Small
 * private helpers turn role lists into comma-separated script literals, and they treat 65535 as an
 * index that excludes nothing. Every file is written in code page 1251. Skeleton methods leave an
 * existing test file untouched, while the procedure and data writers call
 * ScriptGenerator.ClearFile before recreating their files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Plugins.TestManagement.Dialogs;
using Zalnovel.Ide.Plugins.TestManagement.Generators;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.TestManagement
{
    /// <summary>
    /// Holds only static members and no state, so each method's output depends only on its
    /// arguments, the files already on disk and WorkspaceData.UnitNames.
    /// </summary>
    internal class ScriptTemplateGenerator
    {
        /// <summary>
        /// Builds one default literal per property for a dataset Values list: an empty quoted
        /// string when Type is exactly "string", otherwise 0. For a string property followed by an
        /// int property the loop builds ", \"\", 0" and the result is " \"\", 0". An empty list
        /// gives "".
        /// </summary>
        static string ListPropertyValues(IReadOnlyList<PropertyDescriptor> list)
        {
            string r = "";
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Type == "string")
                    r += ", \"\"";
                else
                    r += ", 0";
            }
            // Substring(1) removes only the leading comma, so a non-empty result keeps one leading
            // space before the first item.
            if (!String.IsNullOrEmpty (r))
                return r.Substring(1);
            return "";
        }

        /// <summary>
        /// Builds the quoted, comma-joined property names that pair by index with
        /// ListPropertyValues. Names "A" and "B" give " \"A\", \"B\"", with the leading space left
        /// by Substring(1). An empty list gives "".
        /// </summary>
        static string ListProperties(IReadOnlyList<PropertyDescriptor> list)
        {
            string r = "";
            for (int i = 0; i < list.Count; i++)
            {
                r += ", \"" + list[i].Name + "\"";
            }
            if (!String.IsNullOrEmpty (r))
                return r.Substring(1);
            return "";
        }

        /// <summary>
        /// Writes the shared procedure library as separate .utx files into includeDir. The
        /// procedures call one another by name: InitializeUnit calls MakeConnections and
        /// StartCheck, MakeConnections calls MakeConnection once per object, StartCheck calls
        /// CheckAddress and VerifyWaitUnit, and StartCheckNegative calls MakeConnections,
        /// StartCheck and CheckStartFail. bSl2 selects the ActivateUnit-based start sequence and
        /// skips CheckAddress, StartCheck, MakeConnection and MakeConnections. checkprotocol
        /// controls whether VerifyFail is written, and protocol becomes the message prefix inside
        /// it.
        /// </summary>
        internal static void CreateProcedures(string includeDir, bool checkprotocol, string protocol, bool bSl2 = false)
        {
            // CreateDirectory does nothing when the folder already exists, so repeated runs reach
            // the file writes.
            Directory.CreateDirectory(includeDir);
            // File.Open with FileMode.CreateNew throws IOException when the file is still present,
            // so ClearFile has to run before each open for a repeated generation to succeed.
            ScriptGenerator.ClearFile(includeDir + @"\StopUnit.utx");
            TextWriter w = new StreamWriter(File.Open(includeDir + @"\StopUnit.utx", FileMode.CreateNew), Encoding.GetEncoding(1251));
            // The using block disposes the writer and flushes the file. The same variable w is
            // then reassigned for each later procedure, and each new writer gets its own using
            // block.
            using (w)
            {
                /*  Процедура инициирующая остановку модуля    */
                w.WriteLine("; Процедура инициирующая остановку модуля");
                // In the header, a line "Name | text" declares a parameter, and "Name : value |
                // text" declares one with a default that callers may omit. The script below uses
                // these names in angle brackets.
                w.WriteLine("Goal:");
                w.WriteLine("  Обеспечивает подачу команды остановки модуля (Kernel.Stop) и контролирует корректность выгрузки");
                w.WriteLine("Procedure : StopUnit");
                w.WriteLine("  Unit                       | Модуль");
                w.WriteLine("  Machine                    | Имя машины состояний");
                w.WriteLine("  BeforeEndState : \"Started\" | Используется для указания состояния в котором находится модуль, перед остановкой");
                w.WriteLine("  EndState : \"End\"           | Используется для указания состояния в котором находится модуль, перед остановкой");
                w.WriteLine("Script ; Тело процедуры ");
                // Sends Kernel.Stop and then expects one StateChanged from BeforeEndState to
                // EndState. Both states have defaults, so a caller only has to pass Unit and
                // Machine.
                w.WriteLine("  10: Send <Unit>");
                w.WriteLine("    Kernel.Stop  : 1              ; Команда остановки");
                w.WriteLine("  20: Receive <Unit>");
                w.WriteLine("    Kernel.StateChanged : 1");
                w.WriteLine("      MachineName : <Machine>     ; - Имя конечного автомата перешедшего в новое состояние");
                w.WriteLine("      OldState : <BeforeEndState> ; - Старое состояние машины");
                w.WriteLine("      NewState : <EndState>       ; - Новое состояние машины");
                w.WriteLine("      Event : <Kernel.Stop>       ; - Событие, активировавшее переход");
            }
            /*  Процедура CheckAddress    */
            ScriptGenerator.ClearFile(includeDir + @"\CheckAddress.utx");
            // For the bSl2 layout the ClearFile above still runs, but no new CheckAddress.utx is
            // written.
            if (!bSl2)
            {
                w = new StreamWriter(File.Open(includeDir + @"\CheckAddress.utx", FileMode.CreateNew), Encoding.GetEncoding(1251));
                using (w)
                {
                    // Receives the module's address-validity query and answers with the caller's
                    // IsValid, which defaults to True. StartCheck runs this once per object.
                    w.WriteLine("; Процедура для перехвата проверки валидности адреса");
                    w.WriteLine("Procedure : CheckAddress");
                    w.WriteLine("  Unit           | Модуль");
                    w.WriteLine("  Address        | Адрес для проверки");
                    w.WriteLine("  IsValid : True | Что вернуть модулю");
                    w.WriteLine("Script ; Тело процедуры ");
                    w.WriteLine("  010: Receive <Unit>");
                    w.WriteLine("    Kernel.Host.IsValidAddress : 1 ; Позволяет проверить корректность адреса");
                    w.WriteLine("      Address : <Address>          ; - Адрес, который надо проверить");
                    w.WriteLine("  020: Send <Unit>");
                    w.WriteLine("    Kernel.Host.IsValidAddressAnswer : 1 ; Содержит результат проверки адреса");
                    w.WriteLine("      Address : <Address>          ; - Адрес, который надо было проверить");
                    w.WriteLine("      AddressValid : <IsValid>     ; - Указывает был ли адрес правильным");
                }
            }
            /*  Процедура VerifyFail    */
            if (checkprotocol)
            {
                // Both the ClearFile call and the write happen only when checkprotocol is set.
                // When it is not set, an existing VerifyFail.utx is left as it was.
                ScriptGenerator.ClearFile(includeDir + @"\VerifyFail.utx");
                w = new StreamWriter(File.Open(includeDir + @"\VerifyFail.utx", FileMode.CreateNew), Encoding.GetEncoding(1251));
                using (w)
                {
                    w.WriteLine("; Процедура VerifyFail");
                    w.WriteLine("Name: VerifyFail");
                    w.WriteLine("Goal:");
                    w.WriteLine("  Контролирует приход сообщения об ошибке (Fail)");
                    w.WriteLine("Procedure: VerifyFail");
                    w.WriteLine("  Unit             | Модуль");
                    w.WriteLine("  Machine          | Имя машины состояний");
                    w.WriteLine("  ErrorCode        | Код ошибки");
                    w.WriteLine("  OldState : Idle  | Предыдущее (рабочее состояние)");
                    w.WriteLine("  NewState : End   | Состояние, в которое ведет переход по ошибке (Fail)");
                    w.WriteLine("  BeforeFailEvent  | Событие, приведшее к выбросу сообщения об ошибке (Fail)");
                    w.WriteLine("Script  ; Тело процедуры");
                    w.WriteLine("  10: Receive <Unit>");
                    // The protocol name is joined directly into the message kind, so protocol "P"
                    // makes the step expect a "P.Fail" message.
                    w.WriteLine("    " + protocol + ".Fail : 1 ; Высылается в случае ошибки модуля PSE");
                    w.WriteLine("      Error : <ErrorCode>       ; Код ошибки");
                    w.WriteLine("  20: Receive <unit>");
                    w.WriteLine("    Kernel.StateChanged : 1     ; Событие, присылаемое в момент изменения состояния конечного автомата");
                    w.WriteLine("      MachineName : <Machine>   ; - Имя конечного автомата перешедшего в новое состояние");
                    w.WriteLine("      OldState : <OldState>     ; - Старое состояние машины");
                    w.WriteLine("      NewState : <NewState>     ; - Новое состояние машины");
                    w.WriteLine("      Event : <BeforeFailEvent> ; - Событие, активировавшее переход");
                }
            }

            /*  Процедура StartCheck    */
            ScriptGenerator.ClearFile(includeDir + @"\StartCheck.utx");
            // As with CheckAddress, ClearFile runs in both layouts, but the file is rewritten only
            // when bSl2 is false.
            if (!bSl2)
            {
                w = new StreamWriter(File.Open(includeDir + @"\StartCheck.utx", FileMode.CreateNew), Encoding.GetEncoding(1251));
                using (w)
                {
                    w.WriteLine("; Инициализирует модуль (проверка запуска)");
                    w.WriteLine("Name: StartCheck");
                    w.WriteLine("Goal:");
                    w.WriteLine("  Инициализирует модуль (проверка успешного сценария запуска)");
                    w.WriteLine("Procedure : StartCheck");
                    w.WriteLine("  Unit                 | Модуль");
                    w.WriteLine("  Machine              | Имя машины состояний");
                    w.WriteLine("  Aliases              | Адреса (массив)");
                    w.WriteLine("  ObjectsCount         | Число объектов (число)");
                    // The ValidFlags default is a fixed list of True values. The CheckAddress loop
                    // reads it by index, so callers with more objects than that list holds must
                    // pass their own ValidFlags.
                    w.WriteLine("  ValidFlags : {True, True, True, True, True, True, True, True, True, True, True, True, True, True, True} | Массив валидностей адресов");
                    w.WriteLine("  UnitsToWaitCount : 0 | Число адресов модулей для ожидания");
                    w.WriteLine("  UnitsToWait : {}     | Список адресов модулей для ожидания");
                    w.WriteLine("Script ; Тело процедуры ");
                    // Sends StartScheme as if from the scheme loader, loops CheckAddress over
                    // ObjectsCount aliases, loops VerifyWaitUnit over UnitsToWaitCount addresses,
                    // and finally expects the Idle to CheckOptions transition.
                    w.WriteLine("  10: Send <Unit> : <SchemeLoader>      ; Имитируем активацию модуля загрузчиком схем");
                    w.WriteLine("    Kernel.SchemeLoader.StartScheme : 1 ; Используется для запуска схемы (внутреннее сообщение модуля-загрузчика)");
                    w.WriteLine("  ; Цикл проверки валидности адресов");
                    // <i> is the loop index that feeds the get: lookups into Aliases and
                    // ValidFlags. With ObjectsCount 0 the body runs no times and no address check
                    // is expected.
                    w.WriteLine("  20: Repeat <<ObjectsCount>> : <i>");
                    w.WriteLine("    1 : Call <CheckAddress>             ; Инициируем проверку адреса");
                    w.WriteLine("      Unit : <Unit>                     ; Модуль");
                    w.WriteLine("      Address : <get:<Aliases>, <i>>    ; Адрес для проверки");
                    w.WriteLine("      IsValid : <get:<ValidFlags>, <i>> ; Флаг валидности адреса");
                    w.WriteLine("  ; Цикл ожидания адресов");
                    w.WriteLine("  25: Repeat <<UnitsToWaitCount>> : <i>");
                    w.WriteLine("    1 : Call <VerifyWaitUnit>");
                    w.WriteLine("      Unit : <Unit>");
                    w.WriteLine("      SchemeLoader : <SchemeLoader>");
                    w.WriteLine("      Address : <get:<UnitsToWait>,<i>>");
                    w.WriteLine("  30: Receive <Unit>");
                    w.WriteLine("    Kernel.StateChanged : 1 ; Событие, присылаемое в момент изменения состояния конечного автомата");
                    w.WriteLine("      MachineName : <Machine>                   ; - Имя конечного автомата перешедшего в новое состояние");
                    w.WriteLine("      OldState : Idle                           ; - Старое состояние машины");
                    w.WriteLine("      NewState : CheckOptions                   ; - Новое состояние машины");
                    w.WriteLine("      Event : <Kernel.SchemeLoader.StartScheme> ; - Событие, активировавшее переход  ");
                }
            }
            /*  Процедура InitializeUnit    */
            ScriptGenerator.ClearFile(includeDir + @"\InitializeUnit.utx");
            // InitializeUnit is written in both layouts. Its parameter list and script body depend
            // on bSl2, and they must match what GenerateTestSkeleton and
            // GenerateSuccessStartSkeleton pass for the same mode.
            w = new StreamWriter(File.Open(includeDir + @"\InitializeUnit.utx", FileMode.CreateNew), Encoding.GetEncoding(1251));
            using (w)
            {
                w.WriteLine("; Инициализирует модуль");
                w.WriteLine("Name: InitializeUnit");
                w.WriteLine("Goal:");
                w.WriteLine("  Проверка успешного сценария инициализации модуля");
                w.WriteLine("Procedure : InitializeUnit");
                w.WriteLine("  Unit                                 | Модуль");
                w.WriteLine("  Machine                              | Имя машины состояний");
                w.WriteLine("  WorkState : Started                  | Рабочее состояние");
                w.WriteLine("  Roles                                | Роли (массив)");
                // The bSl2 layout takes Addresses and property lists without counts. The other
                // layout also needs Types, ObjectsCount, ValidFlags, alias lists and
                // PropertiesCount for its explicit loops.
                if (bSl2)
                {
                    w.WriteLine("  Addresses                            | Адреса (массив)");
                    w.WriteLine("  ; Свойства");
                    w.WriteLine("  Properties : {}                      | Имена свойств, которые потребуется установить");
                    w.WriteLine("  Values : {}                          | Значения свойств, которые потребуется установить");
                }
                else
                {
                    w.WriteLine("  Types                                | Типы (массив)");
                    w.WriteLine("  Aliases                              | Адреса (массив)");
                    w.WriteLine("  ObjectsCount                         | Число объектов (число)");
                    // AliasesToCheckCount and AliasesToCheck default to ObjectsCount and Aliases,
                    // so by default the start check validates every connected address.
                    w.WriteLine("  AliasesToCheckCount : <ObjectsCount> | Число адресов, которые будет проверять модуль");
                    w.WriteLine("  ValidFlags : {True, True, True, True, True, True, True, True, True, True, True, True, True, True, True} | Массив валидностей адресов");
                    w.WriteLine("  AliasesToCheck : <Aliases>           | Адреса, которые будут проверяться модулем");
                    w.WriteLine("  StateChanges : 1                     | 1 - обрабатываются события смены состояний, 0 - нет");
                    w.WriteLine("  ; Свойства");
                    w.WriteLine("  Properties : {}                      | Имена свойств, которые потребуется установить");
                    w.WriteLine("  Values : {}                          | Значения свойств, которые потребуется установить");
                    w.WriteLine("  PropertiesCount : 0                  | Число свойств, которые потребуется установить");
                }
                w.WriteLine("  ; Ожидание модулей");
                w.WriteLine("  UnitsToWaitCount : 0                 | Число адресов модулей для ожидания");
                w.WriteLine("  UnitsToWait : {}                     | Список адресов модулей для ожидания");
                w.WriteLine("Script ; Тело процедуры ");
                // Intercept on the scheme loader comes first, so the later Receive steps can
                // observe the loader-bound messages as Kernel.InterceptedMessage.
                w.WriteLine("  10: Intercept <SchemeLoader>");
                if (bSl2)
                {
                    w.WriteLine("  ; Активируем модуль");
                    // In the bSl2 layout a single ActivateUnit step hands over properties, roles
                    // and addresses together. The script then waits for WaitUnit requests, the
                    // intercepted ActivateAnswer with Result True, and the Idle to WorkState
                    // transition caused by Kernel.Activate.
                    w.WriteLine("  20: ActivateUnit <Unit> : <SchemeLoader>");
                    w.WriteLine("    Properties: <Properties>");
                    w.WriteLine("    Values    : <Values>");
                    w.WriteLine("    Roles     : <Roles>");
                    w.WriteLine("    Addresses : <Addresses>");
                    w.WriteLine("  ; Устанавливаем свойства");
                    // Loop index <j> walks UnitsToWait. With the default UnitsToWaitCount of 0 no
                    // WaitUnit exchange is expected.
                    w.WriteLine("  30: Repeat <<UnitsToWaitCount>> : <j>");
                    w.WriteLine("    1 : Call <VerifyWaitUnit>");
                    w.WriteLine("      Unit : <Unit>");
                    w.WriteLine("      Address : <get:<UnitsToWait>, <j>>          ; - Адрес, который надо проверить");
                    w.WriteLine("      SchemeLoader : <SchemeLoader>");
                    w.WriteLine("  40 : Receive <Unit>         ; Перехватываем сообщение о том, что модуль успешно инициализировался");
                    w.WriteLine("    Kernel.InterceptedMessage : 1");
                    w.WriteLine("      Message.Kind : <Kernel.ActivateAnswer>");
                    w.WriteLine("      Message.SourceId : <Unit>");
                    w.WriteLine("      Message.TargetId : <SchemeLoader>");
                    w.WriteLine("      Message.Generation : 1");
                    w.WriteLine("      Message.Message : \"\"");
                    w.WriteLine("      Message.Result : True");
                    w.WriteLine("  50: Receive <Unit>");
                    w.WriteLine("    Kernel.StateChanged : 1   ; Событие, присылаемое в момент изменения состояния конечного автомата");
                    w.WriteLine("      MachineName : <Machine> ; - Имя конечного автомата перешедшего в новое состояние");
                    w.WriteLine(
                        "      OldState : Idle ; - Старое состояние машины");
                    w.WriteLine("      NewState : <WorkState>  ; - Новое состояние машины");
                    w.WriteLine("      Event : <Kernel.Activate>  ; - Событие, активировавшее переход ");
                }
                else
                {
                    // The other layout plays the scheme loader step by step. It sends each
                    // property and expects an Idle to Idle StateChanged for each, sends
                    // AllPropertiesLoaded, builds connections through MakeConnections, runs
                    // StartCheck, intercepts StartSchemeAnswer, and expects CheckOptions to
                    // WorkState on Kernel.Start.
                    w.WriteLine("  ; Устанавливаем свойства");
                    // PropertiesCount drives this loop and must not exceed the lengths of
                    // Properties and Values, since get: indexes both with the same <i>.
                    w.WriteLine("  20: Repeat <<PropertiesCount>> : <i>");
                    w.WriteLine("    1 : Send <Unit> : <SchemeLoader>");
                    w.WriteLine("      Kernel.SchemeLoader.SetProperty : 1 ; Используется загрузчиком схем для передачи модулю значения свойства");
                    w.WriteLine("        PropertyName : <get:<Properties>, <i>> ; Имя свойства");
                    w.WriteLine("        PropertyValue : <get:<Values>,<i>>     ; Значение свойства");
                    w.WriteLine("    2 : Receive <Unit>");
                    w.WriteLine("      Kernel.StateChanged : 1");
                    w.WriteLine("        Event : <Kernel.SchemeLoader.SetProperty>");
                    w.WriteLine("        MachineName : <Machine>");
                    w.WriteLine("        NewState : \"Idle\"");
                    w.WriteLine("        OldState : \"Idle\"");
                    w.WriteLine("  ; Проверяем реакцию модуля на AllPropertiesLoaded");
                    w.WriteLine("  30: Send <Unit> : <SchemeLoader>");
                    w.WriteLine("    Kernel.SchemeLoader.AllPropertiesLoaded : 1");
                    w.WriteLine("  40 : Receive <Unit>");
                    w.WriteLine("    Kernel.StateChanged : 1");
                    w.WriteLine("      Event : <Kernel.SchemeLoader.AllPropertiesLoaded>");
                    w.WriteLine("      MachineName : <Machine>");
                    w.WriteLine("      NewState : \"Idle\"");
                    w.WriteLine("      OldState : \"Idle\"");
                    w.WriteLine("  ; Настраиваем связи");
                    // MakeConnections receives the full Aliases list, while the later StartCheck
                    // receives AliasesToCheck. This lets a caller connect more objects than it
                    // expects the module to validate.
                    w.WriteLine("  50: Call <MakeConnections> ; Создаем связи");
                    w.WriteLine("    Unit : <Unit>");
                    w.WriteLine("    Machine : <Machine>");
                    w.WriteLine("    Roles : <Roles>");
                    w.WriteLine("    Types : <Types>");
                    w.WriteLine("    Aliases : <Aliases>");
                    w.WriteLine("    ObjectsCount : <ObjectsCount>");
                    w.WriteLine("    ValidFlags : <ValidFlags>");
                    w.WriteLine("    StateChanges : <StateChanges>");
                    w.WriteLine("  ; Активация модуля");
                    w.WriteLine("  60: Call <StartCheck>");
                    w.WriteLine("    Unit : <Unit>");
                    w.WriteLine("    Machine : <Machine>");
                    w.WriteLine("    Aliases : <AliasesToCheck>");
                    w.WriteLine("    ObjectsCount : <AliasesToCheckCount>");
                    w.WriteLine("    UnitsToWaitCount : <UnitsToWaitCount>");
                    w.WriteLine("    UnitsToWait : <UnitsToWait>");
                    w.WriteLine("  70 : Receive <Unit>         ; Перехватываем сообщение о том, что модуль успешно инициализировался");
                    w.WriteLine("    Kernel.InterceptedMessage : 1");
                    w.WriteLine("      Message.Kind : <Kernel.SchemeLoader.StartSchemeAnswer>");
                    w.WriteLine("      Message.SourceId : <Unit>");
                    w.WriteLine("      Message.TargetId : <SchemeLoader>");
                    w.WriteLine("  80: Receive <Unit>");
                    w.WriteLine("    Kernel.StateChanged : 1   ; Событие, присылаемое в момент изменения состояния конечного автомата");
                    w.WriteLine("      MachineName : <Machine> ; - Имя конечного автомата перешедшего в новое состояние");
                    w.WriteLine(
                        "      OldState : CheckOptions ; - Старое состояние машины");
                    w.WriteLine("      NewState : <WorkState>  ; - Новое состояние машины");
                    w.WriteLine("      Event : <Kernel.Start>  ; - Событие, активировавшее переход ");
                }
            }

            /*  Процедура MakeConnection    */
            ScriptGenerator.ClearFile(includeDir + @"\MakeConnection.utx");
            // MakeConnection handles one link. It sends ConnectInstance with peer address, role,
            // type and kind, expects the intercepted ConnectInstanceAnswer whose IsConnected
            // equals Result, and then expects StateChanges Idle to Idle transitions.
            if (!bSl2)
            {
                w = new StreamWriter(File.Open(includeDir + @"\MakeConnection.utx", FileMode.CreateNew), Encoding.GetEncoding(1251));
                using (w)
                {
                    w.WriteLine("Procedure : MakeConnection ; Процедура настраивает одно соединение");
                    w.WriteLine("  Unit       | Модуль");
                    w.WriteLine("  Machine    | Имя машины состояний");
                    w.WriteLine("  Role       | Роль подключаемого модуля");
                    w.WriteLine("  Module     | Адрес подключаемого модуля");
                    w.WriteLine("  ModuleType | Тип подключаемого модуля");
                    w.WriteLine("  ConnectionKind : <LinkKind.Directed> | Тип связи  ");
                    w.WriteLine("  Result : True | Результат");
                    w.WriteLine("  StateChanges : 1 | Число сообщений StateChanged");
                    w.WriteLine("Script ; Тело процедуры ");
                    w.WriteLine("  10: Send <Unit> : <SchemeLoader>");
                    w.WriteLine("    Kernel.SchemeLoader.ConnectInstance  : 1 ; Используется загрузчиком схем для информирования модуля о том, что в схеме есть взаимодействующий с ним модуль");
                    w.WriteLine("      PeerAddress : <Module> ; Адрес подключаемого модуля");
                    w.WriteLine("      Role : <Role> ; Роль");
                    w.WriteLine("      PeerType : <ModuleType> ; Тип подключаемого модуля");
                    w.WriteLine("      ConnectionKind : <ConnectionKind> ; Тип связи");
                    w.WriteLine("  20: Receive <Unit> ; Используется модулем для информирования загрузчика о том, что переданный адрес другого модуля и роль приняты");
                    w.WriteLine("    Kernel.InterceptedMessage : 1        ; Перехваченное сообщение");
                    w.WriteLine("      Message.Kind : <Kernel.SchemeLoader.ConnectInstanceAnswer> ; - Перехваченное сообщение (вложенный контейнер)");
                    w.WriteLine("      Message.Generation : 1             ; - Перехваченное сообщение (вложенный контейнер)");
                    w.WriteLine("      Message.SourceId : <Unit>          ; - Перехваченное сообщение (вложенный контейнер)");
                    w.WriteLine("      Message.TargetId : <SchemeLoader>  ; - Перехваченное сообщение (вложенный контейнер)");
                    w.WriteLine("      Message.IsConnected : <Result>     ; Удалось ли подключиться");
                    // Repeat with no index variable: it just receives StateChanges copies of the
                    // same StateChanged, so 0 expects none and 2 expects two.
                    w.WriteLine("  30: Repeat <<StateChanges>>");
                    w.WriteLine("    1: Receive <Unit>");
                    w.WriteLine("      Kernel.StateChanged : 1 ; Событие, присылаемое в момент изменения состояния конечного автомата");
                    w.WriteLine("        MachineName : <Machine>                       ; - Имя конечного автомата перешедшего в новое состояние");
                    w.WriteLine("        OldState : Idle                               ; - Старое состояние машины");
                    w.WriteLine("        NewState : Idle                               ; - Новое состояние машины");
                    w.WriteLine("        Event : <Kernel.SchemeLoader.ConnectInstance> ; - Событие, активировавшее переход");
                }
            }
            /*  Процедура MakeConnections    */
            ScriptGenerator.ClearFile(includeDir + @"\MakeConnections.utx");
            // MakeConnections loops MakeConnection over ObjectsCount entries and takes role,
            // address, type and expected result from the same index of Roles, Aliases, Types and
            // ValidFlags, so these arrays must be at least ObjectsCount long.
            if (!bSl2)
            {
                w = new StreamWriter(File.Open(includeDir + @"\MakeConnections.utx", FileMode.CreateNew), Encoding.GetEncoding(1251));
                using (w)
                {
                    w.WriteLine("; Устанавливает соединения");
                    w.WriteLine("Procedure : MakeConnections ");
                    w.WriteLine("  Unit            | Модуль (адрес)");
                    w.WriteLine("  Machine         | Имя машины состояний");
                    w.WriteLine("  Roles           | Роли (массив)");
                    w.WriteLine("  Types           | Типы (массив)");
                    w.WriteLine("  Aliases         | Адреса (массив)");
                    w.WriteLine("  ObjectsCount    | Число объектов (число)");
                    w.WriteLine("  ValidFlags : {True, True, True, True, True, True, True, True, True, True, True, True, True, True, True} | Массив валидностей ролей");
                    w.WriteLine("  StateChanges : 1| Число StateChanged на соединение с одним объектом");
                    w.WriteLine("Script ; Тело процедуры ");
                    w.WriteLine("  10: Repeat <<ObjectsCount>> : <i>    ; Устанавливаем соединения");
                    w.WriteLine("    1 : Call <MakeConnection>");
                    w.WriteLine("      Unit : <Unit>                     ; Модуль");
                    w.WriteLine("      Machine : <Machine>               ; Имя машины состояний");
                    w.WriteLine("      Role : <get: <Roles>, <i>>        ; Роль подключаемого модуля");
                    w.WriteLine("      Module : <get: <Aliases>, <i>>    ; Адрес подключаемого модуля");
                    w.WriteLine("      ModuleType : <get: <Types>, <i>>  ; Тип подключаемого модуля        ");
                    w.WriteLine("      Result : <get: <ValidFlags>, <i>> ; Успешность установки связей");
                    w.WriteLine("      StateChanges : <StateChanges>");
                }
            }

            /*  Процедура CheckStartFail    */
            ScriptGenerator.ClearFile(includeDir + @"\CheckStartFail.utx");
            // CheckStartFail is written in both layouts. It expects the intercepted scheme-loader
            // Fail with ModuleNotReady and the given Details, then the transition from
            // BeforeEndState, by default CheckOptions, to EndState, by default End.
            w = new StreamWriter(File.Open(includeDir + @"\CheckStartFail.utx", FileMode.CreateNew), Encoding.GetEncoding(1251));
            using (w)
            {
                w.WriteLine("Goal:");
                w.WriteLine("  Контролирует в скрипте сбой модуля на этапе загрузки");
                w.WriteLine("Procedure : CheckStartFail ");
                w.WriteLine("  Unit                          | Модуль (адрес)");
                w.WriteLine("  Machine                       | Имя машины состояний");
                w.WriteLine("  Details                       | Детальное сообщение об ошибке");
                w.WriteLine("  BeforeEndEvent                | Событие, активировавшее переход (Fail)");
                w.WriteLine("  BeforeEndState : CheckOptions | Состояние перед остановкой");
                w.WriteLine("  EndState: End                 | Имя конечного состояния");
                w.WriteLine("Script ; Тело процедуры ");
                w.WriteLine("  1: Receive <Unit>");
                w.WriteLine("    Kernel.InterceptedMessage : 1");
                w.WriteLine("      Message.Kind : <Kernel.SchemeLoader.Fail>  ; - Перехваченное сообщение (вложенный контейнер)");
                w.WriteLine("      Message.Generation : 1                     ; - Поколение");
                w.WriteLine("      Message.SourceId : <Unit>                  ; - От кого");
                w.WriteLine("      Message.TargetId : <SchemeLoader>          ; - Кому");
                w.WriteLine("      Message.Error : <SchemeLoaderErrors.ModuleNotReady> ; Ожидаемый код события");
                w.WriteLine("      Message.Message : <Details>");
                w.WriteLine("  2: Receive <Unit>");
                w.WriteLine("    Kernel.StateChanged : 1 ; Событие, присылаемое в момент изменения состояния конечного автомата");
                w.WriteLine("      MachineName : <Machine> ; - Имя конечного автомата перешедшего в новое состояние");
                w.WriteLine("      OldState : <BeforeEndState> ; - Старое состояние машины");
                w.WriteLine("      NewState : <EndState> ; - Новое состояние машины");
                w.WriteLine("      Event : <BeforeEndEvent> ; - Событие, активировавшее переход");
            }

            /*  Процедура VerifyWaitUnit    */
            ScriptGenerator.ClearFile(includeDir + @"\VerifyWaitUnit.utx");
            // VerifyWaitUnit catches one intercepted WaitUnit request for Address and replies to
            // it with WaitUnitAnswer as the scheme loader.
            w = new StreamWriter(File.Open(includeDir + @"\VerifyWaitUnit.utx", FileMode.CreateNew), Encoding.GetEncoding(1251));
            using (w)
            {
                w.WriteLine("Goal:");
                w.WriteLine("  Обеспечивает перехват команды WaitUnit");
                w.WriteLine("Procedure: VerifyWaitUnit");
                w.WriteLine("  Unit         | Тестируемый модуль");
                w.WriteLine("  SchemeLoader | Перехватываемый модуль Kernel.SchemeLoader");
                w.WriteLine("  Address      | Адрес модуля, который нужно дождаться");
                w.WriteLine("Script  ; Тело процедуры");
                w.WriteLine("  10 : Receive <Unit>");
                w.WriteLine("    Kernel.InterceptedMessage : 1");
                w.WriteLine("      Message.Kind : <Kernel.SchemeLoader.WaitUnit>");
                w.WriteLine("      Message.Generation : 1");
                w.WriteLine("      Message.SourceId : <Unit>");
                w.WriteLine("      Message.TargetId : <SchemeLoader>");
                w.WriteLine("      Message.Address : <Address>");
                w.WriteLine("  20 : Send <Unit> : <SchemeLoader>");
                w.WriteLine("    Kernel.SchemeLoader.WaitUnitAnswer : 1");
            }

            /*  Процедура StartCheckNegative    */
            ScriptGenerator.ClearFile(includeDir + @"\StartCheckNegative.utx");
            // StartCheckNegative is written in both layouts: it runs the start sequence with some
            // links marked invalid and then requires the start failure through CheckStartFail.
            w = new StreamWriter(File.Open(includeDir + @"\StartCheckNegative.utx", FileMode.CreateNew), Encoding.GetEncoding(1251));
            using (w)
            {
                w.WriteLine("Goal:");
                w.WriteLine("  Инициализирует модуль");
                w.WriteLine("Procedure : StartCheckNegative");
                w.WriteLine("  Unit                          | Модуль");
                w.WriteLine("  Machine                       | Имя машины состояний");
                w.WriteLine("  Roles                         | Роли (массив)");
                w.WriteLine("  Types                         | Типы (массив)");
                if (bSl2)
                    w.WriteLine("  Adresses                      | Адреса (массив для подключения)");
                else
                {
                    w.WriteLine("  Aliases                       | Адреса (массив для подключения)");
                    w.WriteLine("  AliasesToCheck                | Адреса (массив для валидации на старте)");
                    w.WriteLine("  ObjectsCount                  | Число объектов (число)");
                    w.WriteLine("  AliasesToCheckCount           | Число объектов (число)");
                    // The ConnectionsValidFlags default is a longer fixed list of True values, so
                    // by default all connections succeed and only the later start check is
                    // expected to fail.
                    w.WriteLine("  ConnectionsValidFlags : {True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True, True }");
                    w.WriteLine("  ValidFlags                    | Массив валидности объектов");
                }
                w.WriteLine("  Details                       | Детальное сообщение об ошибке от модуля при старте");
                w.WriteLine("  BeforeEndEvent                | Событие, которое привело к ошибке");
                w.WriteLine("  BeforeEndState : CheckOptions | Состояние, в котором произошла ошибка");
                w.WriteLine("Script ; Тело процедуры ");
                w.WriteLine("  10: Intercept <SchemeLoader>");
                // The bSl2 script activates through ActivateUnit. The other script connects
                // through MakeConnections with ConnectionsValidFlags and then runs StartCheck with
                // the ValidFlags that hold the False entries.
                if (bSl2)
                {
                    w.WriteLine("  ; Активируем модуль");
                    w.WriteLine("  20: ActivateUnit <Unit> : <SchemeLoader>");
                    w.WriteLine("    Properties: <Properties>");
                    w.WriteLine("    Values    : <Values>");
                    w.WriteLine("    Roles     : <Roles>");
                    w.WriteLine("    Addresses : <Addresses>");
                }
                else
                {
                    w.WriteLine("  20: Call <MakeConnections>");
                    w.WriteLine("    Unit : <Unit>");
                    w.WriteLine("    Machine : <Machine>");
                    w.WriteLine("    Roles : <Roles>");
                    w.WriteLine("    Types : <Types>");
                    w.WriteLine("    Aliases : <Aliases>");
                    w.WriteLine("    ObjectsCount : <ObjectsCount>");
                    w.WriteLine("    ValidFlags : <ConnectionsValidFlags>");
                    w.WriteLine("  30: Call <StartCheck>");
                    w.WriteLine("    Unit : <Unit>");
                    w.WriteLine("    Machine : <Machine>");
                    w.WriteLine("    Aliases : <AliasesToCheck>");
                    w.WriteLine("    ObjectsCount : <AliasesToCheckCount>");
                    w.WriteLine("    ValidFlags : <ValidFlags>");
                }
                // Both layouts end by requiring the failure, passing through the caller's Details,
                // event and state.
                w.WriteLine("  40: Call <CheckStartFail>");
                w.WriteLine("    Unit : <Unit> ;  Модуль (адрес)");
                w.WriteLine("    Machine : <Machine> ;  Имя машины состояний");
                w.WriteLine("    Details : <Details> ;  Детальное сообщение об ошибке");
                w.WriteLine("    BeforeEndEvent : <BeforeEndEvent>;  Событие, активировавшее переход (Fail)");
                w.WriteLine("    BeforeEndState : <BeforeEndState> ;  Состояние перед остановкой");
            }

            /*  Процедура InterceptObjects    */
            ScriptGenerator.ClearFile(includeDir + @"\InterceptObjects.utx");
            // InterceptObjects intercepts every address in Objects. The loop count comes from
            // sizeof, so callers pass only the array.
            w = new StreamWriter(File.Open(includeDir + @"\InterceptObjects.utx", FileMode.CreateNew), Encoding.GetEncoding(1251));
            using (w)
            {
                w.WriteLine("; Обеспечивает перехват массива адресов");
                w.WriteLine("Goal:");
                w.WriteLine("  Обеспечивает перехват массива адресов");
                w.WriteLine("Procedure: InterceptObjects");
                w.WriteLine("  Objects");
                w.WriteLine("Script  ; Тело процедуры");
                // Each pass copies one element into toIntercept with Set, because Intercept takes
                // a single address variable.
                w.WriteLine("  10 : Repeat <<sizeof:<Objects>>> : <i>");
                w.WriteLine("    01 : Set");
                w.WriteLine("      toIntercept : <get: <Objects>, <i>>");
                w.WriteLine("    02 : Intercept <toIntercept>");
            }
        }

        /// <summary>
        /// Collects role names from the children of every direct child of l whose KeyValue equals
        /// one of three exact checklist headings. The match is exact and case-sensitive, and roles
        /// found under more than one heading are added again, so the result can contain duplicates.
        /// If no heading matches, the list is empty.
        /// </summary>
        internal static List<string> DetectRoles(MetaTextLine l)
        {
            var roles = new List<string>();
            string k;
            foreach (var x in l.Nodes)
            {
                k = x.KeyValue;
                if (k == "Роль не совпала, после получения StartScheme ответить Fail:" 
                    ||
                    k == "Одна или несколько ролей не совпали"
                    ||
                    k == "Соединение с одним из модулей не установлено")
                {
                    // Each grandchild line holds one role, and SkanForAddress reduces it to its
                    // first word.
                    foreach (var y in x.Nodes)
                    {
                        roles.Add(SkanForAddress(y.KeyValue));
                    }
                }
            }
            return roles;
        }

        /// <summary>
        /// Strips a leading "роль " or "Роль " (five characters) and trims, then cuts at the first
        /// space. For example, "Роль A1 основной" becomes "A1 основной" and then "A1". A line with
        /// no such prefix and no space is returned unchanged.
        /// </summary>
        private static string SkanForAddress(string x)
        {
            if (x.StartsWith("роль ")) x = x.Substring(5).Trim();
            if (x.StartsWith("Роль ")) x = x.Substring(5).Trim();
            // The c > 0 check means a string that starts with a space is not cut, because IndexOf
            // returns 0 for it.
            int c = x.IndexOf(' ');
            if (c > 0) x = x.Substring(0, c).Trim();
            return x;
        }

        /// <summary>
        /// Returns the addresses as "&lt;name&gt;" items joined by commas, leaving out index x.
        /// Names [A, B, C] with x = 1 give " &lt;A&gt;, &lt;C&gt;". Callers pass 65535 so that no
        /// index matches and all items are kept. An empty list, or one whose only item is excluded,
        /// gives "".
        /// </summary>
        private static string ListAddresses(IList<string> list, int x)
        {
            string r = "";
            for (int i = 0; i < list.Count; i++)
            {
                if (i != x)
                    r += ", <" + list[i] + ">";
            }
            if (!String.IsNullOrEmpty(r))
                return r.Substring(1);
            return "";
        }

        /// <summary>
        /// Like ListAddresses, but writes a "*" placeholder at index x instead of dropping it, so
        /// the positions still line up with the full role list. [A, B] with x = 0 give " *,
        /// &lt;B&gt;".
        /// </summary>
        private static string MakeAddressesToCheck(IList<string> list, int x)
        {
            string r = "";
            for (int i = 0; i < list.Count; i++)
            {
                if (i != x)
                    r += ", <" + list[i] + ">";
                else
                    r += ", *";
            }
            if (!String.IsNullOrEmpty(r))
                return r.Substring(1);
            return "";
        }

        /// <summary>
        /// Returns x comma-joined True values. Substring(2) removes the first ", ", so x = 3 gives
        /// "True, True, True" with no leading space. Zero or a negative x gives "".
        /// </summary>
        private static string MakeConnectionValidFlags(int x)
        {
            string e = "";
            for (int i = 0; i < x; i++)
                e += ", True";
            if (x > 0)
                return e.Substring(2);
            return "";
        }

        /// <summary>
        /// Builds x + 1 comma-separated flags with False only at index exc. For example,
        /// MakeValidFlags(1, 2) yields "True, False, True". An exc outside 0..x, such as 65535,
        /// yields all True. A negative x gives an empty result.
        /// </summary>
        private static string MakeValidFlags(int exc, int x)
        {
            string e = "";
            for (int i = 0; i < x + 1; i++)
                if (i != exc)
                    e += ", True";
                else
                    e += ", False";
            if (x >= 0)
                return e.Substring(2);
            return "";
        }

        /// <summary>
        /// Same joining and exclusion rule as ListAddresses, but each role is written as a quoted
        /// string, matching the Roles arrays of the datasets.
        /// </summary>
        private static string ListRoles(IList<string> list, int x)
        {
            string r = "";
            for (int i = 0; i < list.Count; i++)
            {
                if (i != x)
                    r += ", \"" + list[i] + "\"";
            }
            if (!String.IsNullOrEmpty(r))
                return r.Substring(1);
            return "";
        }

        /// <summary>
        /// Same as ListRoles, but each role is first mapped to a module type name with MakeType.
        /// </summary>
        private static string ListTypes(IList<string> list, int x)
        {
            string r = "";
            for (int i = 0; i < list.Count; i++)
            {
                if (i != x)
                    r += ", \"" + MakeType(list[i]) + "\"";
            }
            if (!String.IsNullOrEmpty(r))
                return r.Substring(1);
            return "";
        }

        /// <summary>
        /// Returns the first workspace unit name that ends with p, so the order of UnitNames
        /// decides between several matches, and a short p can match the end of a longer name. With
        /// no match the result is p prefixed with "Eldavel.". An empty p matches the first unit
        /// name, because every string ends with the empty string.
        /// </summary>
        private static string MakeType(string p)
        {
            foreach (var type in WorkspaceData.UnitNames)
                if (type.EndsWith(p))
                    return type;
            return "Eldavel." + p;
        }

        /// <summary>
        /// Writes a stop-only test into sTestPath. Head takes Goal and References from l, Modules
        /// takes the dialog's module and protocol choices, a Default dataset holds the machine
        /// name, and the script is a single StopUnit call.
        /// </summary>
        internal static void GenerateStopUnitSkeleton(MetaTextLine l, string sTestPath, AddAutomaticTest dialog)
        {
            string path = sTestPath;
            // The test is written only when the file is absent, so an existing or edited test is
            // never overwritten. CreateNew then matches this check.
            if (!File.Exists(path))
            {
                using (TextWriter t = new StreamWriter(File.Open(path, FileMode.CreateNew), Encoding.GetEncoding(1251)))
                {
                    t.WriteLine("; Заготовка создана автоматически. После изменения удалите эту линию.");
                    t.WriteLine("; Тест " + Path.GetFileNameWithoutExtension(path));
                    t.WriteLine("Head ; Заголовок теста");
                    t.WriteLine("  Name: " + Path.GetFileNameWithoutExtension(path));
                    t.WriteLine("  Goal: ; Цель теста");
                    t.WriteLine("    " + l.KeyValue);
                    t.WriteLine("  References: ; Ссылки на пункты чек-листа");
                    t.WriteLine("    " + l.Key + " ; " + l.KeyValue);
                    t.WriteLine("Modules ; Модули, загружаемые для тестирования");
                    // Without IncludeModule no "unit" module is declared, yet the script still
                    // refers to <unit>. The Protocols block appears only when CheckProtocol is
                    // also set.
                    if (dialog.IncludeModule)
                    {
                        t.WriteLine("  unit : " + dialog.Module);
                        t.WriteLine("    Generation : " + dialog.Generation);
                        if (dialog.CheckProtocol)
                        {
                            t.WriteLine("    Protocols ; Требуем поддержку пречисленных ниже протоколов");
                            t.WriteLine("      " + dialog.Protocol + " : " + dialog.Generation);
                        }
                    }
                    t.WriteLine("Datasets  ; Наборы данных");
                    t.WriteLine("  Default");
                    // The Machine value is the dialog's module name in quotes, so the state
                    // machine name is assumed to equal the module name.
                    t.WriteLine("    Machine : \"" + dialog.Module + "\"");
                    t.WriteLine("Script    ; Скрипт тестирования");
                    t.WriteLine("  ; Остановка модуля");
                    t.WriteLine("  10 : Call <StopUnit>");
                    t.WriteLine("    Machine : <Machine>");
                    t.WriteLine("    Unit : <unit>");
                    t.WriteLine("    BeforeEndState : \"Idle\"");
                }
            }
        }

        /// <summary>
        /// Writes a negative start test in which each child of l names one connected role. Each
        /// dataset drops one role, so the module must report missing links: Default drops role 0,
        /// and dataset SetI drops role I. Every dataset marks the dropped position False in
        /// ValidFlags and "*" in AddressesToCheck.
        /// </summary>
        internal static void GenerateStartCheckNegativeSkeleton(MetaTextLine l, string sTestPath, AddAutomaticTest dialog)
        {
            string path = sTestPath;
            if (!File.Exists(path))
            {
                using (TextWriter t = new StreamWriter(File.Open(path, FileMode.CreateNew), Encoding.GetEncoding(1251)))
                {
                    t.WriteLine("; Заготовка создана автоматически. После изменения удалите эту линию.");
                    t.WriteLine("; Тест " + Path.GetFileNameWithoutExtension(path));
                    t.WriteLine("Head ; Заголовок теста");
                    t.WriteLine("  Name: " + Path.GetFileNameWithoutExtension(path));
                    t.WriteLine("  Goal: ; Цель теста");
                    t.WriteLine("    " + l.KeyValue);
                    t.WriteLine("  References: ; Ссылки на пункты чек-листа");
                    t.WriteLine("    " + l.Key + " ; " + l.KeyValue);
                    var roles = new List<string>();
                    var sets = new List<string>();
                    int k = 0;
                    // One role and one set name are added per child, so index i in roles, sets and
                    // l.Nodes all refer to the same checklist line. The children are also written
                    // as extra References.
                    foreach (var x in l.Nodes)
                    {
                        t.WriteLine("    " + x.Key + " ; " + x.KeyValue);
                        roles.Add(SkanForAddress(x.KeyValue));
                        sets.Add("Set" + k);
                        k++;
                    }
                    t.WriteLine("Modules ; Модули, загружаемые для тестирования");
                    if (dialog.IncludeModule)
                    {
                        t.WriteLine("  unit : " + dialog.Module);
                        t.WriteLine("    Generation : " + dialog.Generation);
                        if (dialog.CheckProtocol)
                        {
                            t.WriteLine("    Protocols ; Требуем поддержку пречисленных ниже протоколов");
                            t.WriteLine("      " + dialog.Protocol + " : " + dialog.Generation);
                            t.WriteLine("      Kernel.SchemeLoader : 1");
                        }
                    }
                    t.WriteLine("Datasets  ; Наборы данных");
                    // The Default dataset is labelled with the first child that it covers. When
                    // there are no children, the parent line is used instead.
                    if (l.Nodes.Count > 0)
                        t.WriteLine("  Default ; " + l.Nodes[0].Key + " - " + l.Nodes[0].KeyValue);
                    else
                        t.WriteLine("  Default ; " + l.Key + " - " + l.KeyValue);
                    t.WriteLine("    Machine : \"" + dialog.Module + "\"");
                    // With roles [A, B, C], Default gets Addresses " <B>, <C>", ObjectsCount 2,
                    // ConnectionsValidFlags "True, True", ValidFlags "False, True, True",
                    // ValidObjectsCount 1 and AddressesToCheck " *, <B>, <C>". With no roles,
                    // ObjectsCount becomes -1 and all flag lists are empty.
                    t.WriteLine("    Addresses: { " + ListAddresses(roles, 0) + "}");
                    t.WriteLine("    Roles: { " + ListRoles(roles, 0) + "}");
                    t.WriteLine("    Types: { " + ListTypes(roles, 0) + "}");
                    t.WriteLine("    ObjectsCount : " + (roles.Count - 1));
                    t.WriteLine("    ConnectionsValidFlags : { " + MakeConnectionValidFlags(roles.Count - 1) + " }");
                    t.WriteLine("    ValidFlags : { " + MakeValidFlags(0, roles.Count - 1) + " }");
                    // ValidObjectsCount is passed as AliasesToCheckCount, so the StartCheck loop
                    // in Default covers only the first entry, which is the "*" placeholder.
                    t.WriteLine("    ValidObjectsCount : 1");
                    t.WriteLine("    AddressesToCheck : { " + MakeAddressesToCheck(roles, 0) + " }");
                    // Starts at 1 because Default already covers role 0. Each SetI overrides only
                    // the lists that change, and the rest is inherited from Default. With three
                    // roles, Set1 gets ValidFlags "True, False, True", ValidObjectsCount 2 and
                    // AddressesToCheck " <A>, *, <C>".
                    for (int i = 1; i < roles.Count; i++)
                    {
                        t.WriteLine("  " + sets[i] + " ; " + l.Nodes[i].Key + " - " + l.Nodes[i].KeyValue);
                        t.WriteLine("    Addresses: { " + ListAddresses(roles, i) + "}");
                        t.WriteLine("    Roles: { " + ListRoles(roles, i) + "}");
                        t.WriteLine("    Types: { " + ListTypes(roles, i) + "}");
                        t.WriteLine("    ValidFlags : { " + MakeValidFlags(i, roles.Count - 1) + " }");
                        t.WriteLine("    ValidObjectsCount : " + (i + 1));
                        t.WriteLine("    AddressesToCheck : { " + MakeAddressesToCheck(roles, i) + " }");
                    }
                    t.WriteLine("Script    ; Скрипт тестирования");
                    t.WriteLine("  ; Перехватываем нужные адреса");
                    // Each role address is intercepted in its own step numbered 010, 020 and so
                    // on, which puts StartCheckNegative at step (roles.Count + 1) * 10.
                    for (int i = 0; i < roles.Count; i++)
                    {
                        t.WriteLine("  " + MakeStepName(i + 1) + " : Intercept <" + roles[i] + ">");
                    }
                    t.WriteLine("  ; Инициализация модуля и неудачная попытка подготовки его к работе");
                    t.WriteLine("  " + MakeStepName(roles.Count + 1) + " : Call <StartCheckNegative>");
                    t.WriteLine("    Machine : <Machine>");
                    t.WriteLine("    Unit : <unit>");
                    t.WriteLine("    Aliases : <Addresses>");
                    t.WriteLine("    Roles : <Roles>");
                    t.WriteLine("    Types : <Types>");
                    t.WriteLine("    ObjectsCount : <ObjectsCount>");
                    t.WriteLine("    AliasesToCheck : <AddressesToCheck>");
                    t.WriteLine("    AliasesToCheckCount : <ValidObjectsCount>");
                    t.WriteLine("    ValidFlags : <ValidFlags>");
                    // Details and BeforeEndEvent are fixed here from the dialog's module and
                    // protocol, and they must match what the module sends on failure.
                    t.WriteLine("    Details : \"Модуль " + dialog.Module + " не получил нужных связей\"");
                    t.WriteLine("    BeforeEndEvent : <" + dialog.Protocol + ".Fail>");
                    t.WriteLine("    ConnectionsValidFlags : <ConnectionsValidFlags>");
                }
            }
        }

        /// <summary>
        /// Turns an ordinal into a step label: the value times ten, left-padded with zeros to three
        /// characters. 1 gives "010" and 12 gives "120". From 100 the label simply grows, so 100
        /// gives "1000".
        /// </summary>
        public static string MakeStepName(int x)
        {
            return (x*10).ToString().PadLeft(3, '0');
        }

        /// <summary>
        /// Writes a general test skeleton for sTestPath when the file does not exist. Dataset
        /// values are left as bracketed placeholders for the user to fill. bSecondGen switches the
        /// dataset and call parameters to the bSl2 form of InitializeUnit, so it should match the
        /// flag used when the procedures were generated.
        /// </summary>
        internal static void GenerateTestSkeleton(MetaTextLine l, string sTestPath, AddAutomaticTest dialog, bool bSecondGen, IList<string> roles)
        {
            string path = sTestPath;
            if (!File.Exists(path))
            {
                using (TextWriter t = new StreamWriter(File.Open(path, FileMode.CreateNew), Encoding.GetEncoding(1251)))
                {
                    t.WriteLine("; Заготовка создана автоматически. После изменения удалите эту линию.");
                    t.WriteLine("; Тест " + Path.GetFileNameWithoutExtension(path));
                    t.WriteLine("Head ; Заголовок теста");
                    t.WriteLine("  Name: " + Path.GetFileNameWithoutExtension(path));
                    t.WriteLine("  Goal: ; Цель теста");
                    t.WriteLine("    " + l.KeyValue);
                    t.WriteLine("  References: ; Ссылки на пункты чек-листа");
                    t.WriteLine("    " + l.Key + " ; " + l.KeyValue);
                    t.WriteLine("Modules ; Модули, загружаемые для тестирования");
                    if (dialog.IncludeModule)
                    {
                        t.WriteLine("  unit : " + dialog.Module);
                        t.WriteLine("    Generation : " + dialog.Generation);
                        if (dialog.CheckProtocol)
                        {
                            t.WriteLine("    Protocols ; Требуем поддержку пречисленных ниже протоколов");
                            t.WriteLine("      " + dialog.Protocol + " : " + dialog.Generation);
                            t.WriteLine("      Kernel.SchemeLoader : 1");
                        }
                    }
                    // Two optional interceptor modules can be declared. Both exclude
                    // Kernel.StateChanged from filtering, and the common one gets a fixed type
                    // name.
                    if (dialog.IncludeInterceptor)
                    {
                        t.WriteLine("  interceptor : " + dialog.Interceptor);
                        t.WriteLine("    Filter : Exclude");
                        t.WriteLine("      Kernel.StateChanged");
                    }
                    if (dialog.IncludeCommonInterceptor)
                    {
                        t.WriteLine("  ci : Eldavel.Framework.Kernel.CommonApi.Interceptor");
                        t.WriteLine("    Filter : Exclude");
                        t.WriteLine("      Kernel.StateChanged");
                    }
                    t.WriteLine("Datasets  ; Наборы данных");
                    t.WriteLine("  Default");
                    // Bracketed values are placeholders, not script syntax. The second-generation
                    // layout drops Types, ObjectsCount and PropertiesCount, because its
                    // InitializeUnit does not take them.
                    t.WriteLine    ("    Machine :             [Machine]             ; Имя машины состояний");
                    t.WriteLine    ("    Addresses:            [Addresses]           ; Адреса подключаемых модулей");
                    t.WriteLine    ("    Roles:                [Roles]               ; Роли подключаемых модулей");
                    if (!bSecondGen)
                    {
                        t.WriteLine("    Types:                [Types]               ; Типы подключаемых модулей");
                        t.WriteLine("    ObjectsCount :        [ObjectsCount]        ; Число подключаемых модулей");
                    }
                    t.WriteLine    ("    Properties :          [Properties]          ; Свойства");
                    t.WriteLine    ("    Values :              [Values]              ; Значения свойств");
                    if (!bSecondGen)
                        t.WriteLine("    PropertiesCount :     [PropertiesCount]     ; Число свойств");
                    t.WriteLine("Script    ; Скрипт тестирования");
                    // With the interceptor option the script only installs the interceptors at 010
                    // to 030 and removes them at 950 to 970, and it writes no initialization or
                    // stop steps. The common interceptor's leak check expects LeaksDetected False
                    // after removal.
                    if (dialog.IncludeInterceptor)
                    {
                        t.WriteLine("  010 : InstallInterceptor <interceptor>");
                        t.WriteLine("    To : " + dialog.Module);
                        if (dialog.IncludeCommonInterceptor)
                        {
                            t.WriteLine("  020 : InstallInterceptor <ci>");
                            t.WriteLine("    To : " + dialog.Module);
                            t.WriteLine("  030 : Send <ci>");
                            t.WriteLine("    Kernel.CommonApi.Interceptor.EnableLeaksControl : 1");
                            t.WriteLine("      Module : " + dialog.Interceptor);
                        }

                        t.WriteLine("  950 : UninstallInterceptor <interceptor>");
                        t.WriteLine("    From : " + dialog.Module);
                        if (dialog.IncludeCommonInterceptor)
                        {
                            t.WriteLine("  960 : UninstallInterceptor <ci>");
                            t.WriteLine("    From : " + dialog.Module);
                            t.WriteLine("  970 : Receive <ci>");
                            t.WriteLine("    Kernel.CommonApi.Interceptor.LeaksInformation : 1");
                            t.WriteLine("      LeaksDetected : False");
                        }
                    }
                    else
                    {
                        // Without the interceptor option, the script intercepts each role, calls
                        // InitializeUnit and stops the module. With two roles the steps are 010
                        // and 020 for intercepts, 030 for InitializeUnit, 040 left empty, and 050
                        // for StopUnit.
                        t.WriteLine("  ; Перехватываем нужные адреса");
                        for (int i = 0; i < roles.Count; i++)
                        {
                            t.WriteLine("  " + MakeStepName(i + 1) + " : Intercept <" + roles[i] + ">");
                        }
                        t.WriteLine("  ; Инициализация модуля и подготовка его к работе");
                        t.WriteLine("  " + MakeStepName(roles.Count + 1) + " : Call <InitializeUnit> ");
                        t.WriteLine("    Machine : <Machine>");
                        t.WriteLine("    Unit : <unit>");
                        t.WriteLine("    Roles : <Roles>");
                        if (bSecondGen)
                        {
                            t.WriteLine("    Addresses : <Addresses>");
                        }
                        else
                        {
                            t.WriteLine("    Aliases : <Addresses>");
                            t.WriteLine("    Types : <Types>");
                            t.WriteLine("    ObjectsCount : <ObjectsCount>");
                        }

                        t.WriteLine("    Properties : <Properties>");
                        t.WriteLine("    Values : <Values>");
                        if (!bSecondGen)
                            t.WriteLine("    PropertiesCount : <PropertiesCount>");
                        else
                        {
                            // Second-generation calls pass explicit empty wait lists, while the
                            // first-generation call relies on InitializeUnit's defaults for them.
                            t.WriteLine("    UnitsToWaitCount : 0 ; Число адресов модулей для ожидания");
                            t.WriteLine("    UnitsToWait : {} ; Список адресов модулей для ожидания");
                        }

                        // An empty numbered step is left between initialization and stop as a slot
                        // for the test's own checks.
                        t.WriteLine("  " + MakeStepName(roles.Count + 2) + " : ");

                        t.WriteLine("  ; Остановка модуля");
                        t.WriteLine("  " + MakeStepName(roles.Count + 3) + " : Call <StopUnit>");
                        t.WriteLine("    Machine : <Machine>");
                        t.WriteLine("    Unit : <unit>");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first direct child of l whose KeyValue starts with head and contains
        /// priznak, or null if none does. Because every string contains the empty string, passing
        /// "" for priznak matches on the prefix alone. Grandchildren are not searched.
        /// </summary>
        private static MetaTextLine FindCheckPoint(MetaTextLine l, string head, string priznak)
        {
            string k;
            foreach (var x in l.Nodes)
            {
                k = x.KeyValue;
                if (k.StartsWith(head) && k.Contains(priznak))
                {
                    return x;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes a successful start-and-stop test. Roles come from DetectRoles, and up to four
        /// checkpoints are looked up among l's children: plain success, wrong role, unknown
        /// property and wrong type. Each checkpoint found adds a reference, and the wrong-role,
        /// unknown-property and wrong-type ones also add a dataset that varies the Default
        /// placeholders.
        /// </summary>
        internal static void GenerateSuccessStartSkeleton(MetaTextLine l, string sTestPath, AddAutomaticTest dialog, bool bSecondGen)
        {
            var roles = DetectRoles(l);
            var cp1 = FindCheckPoint(l, "Успешная инициализация - затем останов", "");
            // The ?? chains try alternative checklist wordings in order and keep the first match,
            // so the same checkpoint is found under any of these phrasings.
            var cp3 = FindCheckPoint(l, "Прислать некорректную роль ", "затем провести успешную инициализацию") ?? FindCheckPoint(l, "Прислать некорректную роль ", "провести успешную инициализацию") ?? FindCheckPoint(l, "Передать некорректную роль ", "провести успешную инициализацию");
            var cp4 = FindCheckPoint(l, "Прислать неизвестное свойство ", "затем провести успешную инициализацию");
            var cp5 = FindCheckPoint(l, "Прислать некорректный тип ", "затем провести успешную инициализацию") ?? FindCheckPoint(l, "Прислать некорректный тип ", "провести успешную инициализацию");
            string path = sTestPath;
            if (!File.Exists(path))
            {
                using (TextWriter t = new StreamWriter(File.Open(path, FileMode.CreateNew), Encoding.GetEncoding(1251)))
                {
                    t.WriteLine("; Заготовка создана автоматически. После изменения удалите эту линию.");
                    t.WriteLine("; Тест " + Path.GetFileNameWithoutExtension(path));
                    t.WriteLine("Head ; Заголовок теста");
                    t.WriteLine("  Name: " + Path.GetFileNameWithoutExtension(path));
                    t.WriteLine("  Goal: ; Цель теста");
                    t.WriteLine("    " + l.KeyValue);
                    t.WriteLine("  References: ; Ссылки на пункты чек-листа");
                    t.WriteLine("    " + l.Key + " ; " + l.KeyValue);
                    if (cp1 != null)
                        t.WriteLine("    " + cp1.Key + " ; " + cp1.KeyValue);
                    // Only the plain success checkpoint is referenced in second-generation tests.
                    // Set01 to Set03 below are still written whenever their checkpoints are found,
                    // whatever bSecondGen is.
                    if (!bSecondGen)
                    {
                        if (cp3 != null)
                            t.WriteLine("    " + cp3.Key + " ; " + cp3.KeyValue);
                        if (cp4 != null)
                            t.WriteLine("    " + cp4.Key + " ; " + cp4.KeyValue);
                        if (cp5 != null)
                            t.WriteLine("    " + cp5.Key + " ; " + cp5.KeyValue);
                    }
                    t.WriteLine("Modules ; Модули, загружаемые для тестирования");
                    if (dialog.IncludeModule)
                    {
                        t.WriteLine("  unit : " + dialog.Module);
                        t.WriteLine("    Generation : " + dialog.Generation);
                        if (dialog.CheckProtocol)
                        {
                            t.WriteLine("    Protocols ; Требуем поддержку пречисленных ниже протоколов");
                            t.WriteLine("      " + dialog.Protocol + " : " + dialog.Generation);
                            t.WriteLine("      Kernel.SchemeLoader : 1");
                        }
                    }
                    if (dialog.IncludeInterceptor)
                    {
                        t.WriteLine("  interceptor : " + dialog.Interceptor);
                        t.WriteLine("    Filter : Exclude");
                        t.WriteLine("      Kernel.StateChanged");
                    }
                    if (dialog.IncludeCommonInterceptor)
                    {
                        t.WriteLine("  ci : Eldavel.Framework.Kernel.CommonApi.Interceptor");
                        t.WriteLine("    Filter : Exclude");
                        t.WriteLine("      Kernel.StateChanged");
                    }
                    t.WriteLine("Datasets  ; Наборы данных");
                                        // Default is labelled with the parent line. Unlike
                                        // GenerateTestSkeleton, Types is kept in both layouts
                                        // here, and the second-generation layout gets a
                                        // UnitsToWaitCount placeholder.
                                        t.WriteLine("  Default ; " + l.Key + " ; " + l.KeyValue);
                    t.WriteLine    ("    Machine :             [Machine]             ; Имя машины состояний");
                    t.WriteLine    ("    Addresses:            [Addresses]           ; Адреса подключаемых модулей");
                    t.WriteLine    ("    Roles:                [Roles]               ; Роли подключаемых модулей");
                    t.WriteLine    ("    Types:                [Types]               ; Типы подключаемых модулей");
                    if (!bSecondGen)
                    {
                        t.WriteLine("    ObjectsCount :        [ObjectsCount]        ; Число подключаемых модулей");
                        t.WriteLine("    ValidFlags :          [ValidFlags]          ; Флаги валидности связей");
                        t.WriteLine("    AliasesToCheck :      [AliasesToCheck]      ; Список адресов модулей обязательных к подключению");
                        t.WriteLine("    AliasesToCheckCount : [AliasesToCheckCount] ; Число адресов модулей обязательных к подключению");
                    }
                    t.WriteLine    ("    Properties :          [Properties]          ; Свойства");
                    t.WriteLine    ("    Values :              [Values]              ; Значения свойств");
                        if (!bSecondGen)
                            t.WriteLine("    PropertiesCount :     [PropertiesCount]     ; Число свойств");
                         else
                        {
                            t.WriteLine("    UnitsToWaitCount :     [UnitsToWaitCount]     ; Число свойств");
                        }
                    // Set01 puts an extra "Misty" role in front of the real roles, with its flag
                    // False and type Eldavel.Misty. With roles [A, B] this gives ValidFlags "{
                    // False, True, True}", Addresses "{ <Misty>,  <A>, <B> }" and ObjectsCount 3.
                    if (cp3 != null)
                    {
                        t.WriteLine("  Set01 ; " + cp3.Key + " - " + cp3.KeyValue);
                        // 65535 excludes no index, so MakeValidFlags returns one True per real
                        // role, and the literal False prefix covers the added first entry.
                        t.WriteLine("    ValidFlags : { False, " + MakeValidFlags(65535, roles.Count - 1) + "}");
                        t.WriteLine("    Addresses: { <Misty>, " + ListAddresses(roles, 65535) + " } ");
                        t.WriteLine("    Roles: {\"Misty\", " + ListRoles(roles, 65535) + "} ");
                        t.WriteLine("    Types: {\"Eldavel.Misty\", " + ListTypes(roles, 65535) + "} ");
                        t.WriteLine("    ObjectsCount : " + (roles.Count + 1));
                    }
                    // Set02 adds one property that the module is expected not to know, with value
                    // True and PropertiesCount 1. Its other values come from Default.
                    if (cp4 != null)
                    {
                        t.WriteLine("  Set02 ; " + cp4.Key + " - " + cp4.KeyValue);
                        t.WriteLine("    Properties : {\"MistyProperty\"}");
                        t.WriteLine("    Values : {True}");
                        t.WriteLine("    PropertiesCount : 1");
                    }
                    // Set03 repeats the first real role in front of the list but gives that entry
                    // type Eldavel.Misty and flag False, so only the type differs from a valid
                    // connection.
                    if (cp5 != null)
                    {
                        t.WriteLine("  Set03 ; " + cp5.Key + " - " + cp5.KeyValue);
                        t.WriteLine("    ValidFlags : { False, " + MakeValidFlags(65535, roles.Count - 1) + "}");
                        // The roles.Count check guards the roles[0] lookup. With no detected
                        // roles, Addresses and Roles are written as empty lists while Types still
                        // holds the Misty entry.
                        if (roles.Count > 0)
                        {
                            t.WriteLine("    Addresses: { <" + roles[0] + "> ," + ListAddresses(roles, 65535) + " } ");
                            t.WriteLine("    Roles: {\"" + roles[0] + "\", " + ListRoles(roles, 65535) + "} ");
                        }
                        else
                        {
                            t.WriteLine("    Addresses: { } ");
                            t.WriteLine("    Roles: { } ");
                        }
                        t.WriteLine("    Types: {\"Eldavel.Misty\", " + ListTypes(roles, 65535) + "} ");
                        t.WriteLine("    ObjectsCount : " + (roles.Count + 1));
                    }
                    t.WriteLine("Script    ; Скрипт тестирования");
                    // The interceptor branch mirrors GenerateTestSkeleton: only install and
                    // uninstall steps are written, with no initialization or stop steps.
                    if (dialog.IncludeInterceptor)
                    {
                        t.WriteLine("  010 : InstallInterceptor <interceptor>");
                        t.WriteLine("    To : " + dialog.Module);
                        if (dialog.IncludeCommonInterceptor)
                        {
                            t.WriteLine("  020 : InstallInterceptor <ci>");
                            t.WriteLine("    To : " + dialog.Module);
                            t.WriteLine("  030 : Send <ci>");
                            t.WriteLine("    Kernel.CommonApi.Interceptor.EnableLeaksControl : 1");
                            t.WriteLine("      Module : " + dialog.Interceptor);
                        }

                        t.WriteLine("  950 : UninstallInterceptor <interceptor>");
                        t.WriteLine("    From : " + dialog.Module);
                        if (dialog.IncludeCommonInterceptor)
                        {
                            t.WriteLine("  960 : UninstallInterceptor <ci>");
                            t.WriteLine("    From : " + dialog.Module);
                            t.WriteLine("  970 : Receive <ci>");
                            t.WriteLine("    Kernel.CommonApi.Interceptor.LeaksInformation : 1");
                            t.WriteLine("      LeaksDetected : False");
                        }
                    }
                    else
                    {
                        t.WriteLine("  ; Перехватываем нужные адреса");
                        for (int i = 0; i < roles.Count; i++)
                        {
                            t.WriteLine("  " + MakeStepName(i + 1) + " : Intercept <" + roles[i] + ">");
                        }
                        t.WriteLine("  ; Инициализация модуля и подготовка его к работе");
                        t.WriteLine("  " + MakeStepName(roles.Count + 1) + " : Call <InitializeUnit> ");
                        t.WriteLine("    Machine : <Machine>");
                        t.WriteLine("    Unit : <unit>");
                        t.WriteLine("    Roles : <Roles>");
                        // Second-generation calls pass Addresses plus the wait lists.
                        // First-generation calls pass aliases, types, counts, validity flags and
                        // PropertiesCount, so that the wrong-role and wrong-type datasets can mark
                        // entries invalid.
                        if (bSecondGen)
                        {
                            t.WriteLine("    Addresses : <Addresses> ; Адреса");
                        }
                        else
                        {
                            t.WriteLine("    Aliases : <Addresses>");
                            t.WriteLine("    Types : <Types>");
                            t.WriteLine("    ObjectsCount : <ObjectsCount>");
                            t.WriteLine("    AliasesToCheck : <AliasesToCheck>");
                            t.WriteLine("    AliasesToCheckCount : <AliasesToCheckCount>");
                            t.WriteLine("    ValidFlags : <ValidFlags>");
                            t.WriteLine("    PropertiesCount : <PropertiesCount>");
                        }

                        t.WriteLine("    Properties : <Properties>");
                        t.WriteLine("    Values : <Values>");

                        if (bSecondGen)
                        {
                            t.WriteLine("    UnitsToWaitCount : <UnitsToWaitCount> ; Число адресов модулей для ожидания");
                            t.WriteLine("    UnitsToWait : <UnitsToWait> ; Список адресов модулей для ожидания");
                        }

                        t.WriteLine("  ; Остановка модуля");
                        // StopUnit follows InitializeUnit directly at step (roles.Count + 2) * 10,
                        // with no empty slot step as in GenerateTestSkeleton.
                        t.WriteLine("  " + MakeStepName(roles.Count + 2) + "  : Call <StopUnit>");
                        t.WriteLine("    Machine : <Machine>");
                        t.WriteLine("    Unit : <unit>");
                    }
                }
            }
        }

        /// <summary>
        /// Writes data.utx into dataDir with default dataset values for the given roles. The file
        /// is cleared and recreated on every call, unlike the skeleton tests. First-generation data
        /// lists every role as a valid, checked connection and has no properties. Second-generation
        /// data takes property names and default values from the descriptors and has an empty wait
        /// list.
        /// </summary>
        internal static void CreateData(string dataDir, AddAutomaticTest dialog, IList<string> roles, IReadOnlyList<PropertyDescriptor> properties, bool bSecondGen = false)
        {
            Directory.CreateDirectory(dataDir);
            ScriptGenerator.ClearFile(dataDir + @"\data.utx");
            /*  Блок данных data.utx    */
            using (TextWriter t = new StreamWriter(File.Open(dataDir + @"\data.utx", FileMode.CreateNew), Encoding.GetEncoding(1251)))
            {
                t.WriteLine("; Блок параметров для инициализации модуля");
                t.WriteLine("Machine : \"" + dialog.Module + "\" | Имя машины состояний");
                // 65535 is the no-exclusion index, so every role appears. Roles [A, B] give
                // "Addresses: {  <A>, <B> } ", with the helper's leading space after the extra
                // literal space.
                t.WriteLine("Addresses: { " + ListAddresses(roles, 65535) + " } ");
                t.WriteLine("Roles: {" + ListRoles(roles, 65535) + "} ");
                if (!bSecondGen)
                {
                    t.WriteLine("Types: {" + ListTypes(roles, 65535) + "} ");
                    // ObjectsCount and AliasesToCheckCount both equal roles.Count, so the loops in
                    // MakeConnections and StartCheck visit every role exactly once.
                    t.WriteLine("ObjectsCount : " + roles.Count);
                    // MakeValidFlags(65535, n - 1) yields one True value per role. With no roles it
                    // yields an empty list.
                    t.WriteLine("ValidFlags : {" + MakeValidFlags(65535, roles.Count - 1) + "}");
                    t.WriteLine("AliasesToCheck : {" + ListAddresses(roles, 65535) + "} ");
                    t.WriteLine("AliasesToCheckCount : " + roles.Count);
                    t.WriteLine("Properties : {}");
                    t.WriteLine("Values : {}");
                    t.WriteLine("PropertiesCount : 0");
                }
                else
                {
                    // Names and values come from the same descriptor list in the same order, so
                    // index i of Properties pairs with index i of Values.
                    t.WriteLine("Properties : {" + ListProperties(properties) + "}");
                    t.WriteLine("Values : {" + ListPropertyValues(properties) + "}");
                    t.WriteLine("UnitsToWaitCount : 0");
                    t.WriteLine("UnitsToWait : {}");
                }
            }
        }
    }
}

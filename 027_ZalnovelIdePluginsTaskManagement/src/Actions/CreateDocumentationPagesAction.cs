/*
 * Builds a wiki page for a component and uploads it. The page text is written in Windows-1251 to a
 * temporary file, then an upload tool from EnvPath is run with the page name, the file path and
 * the wiki credentials. Names under the protocol namespace get a protocol layout with scenario,
 * checklist, goal-history and generation links. All other names get a module layout that links to
 * the protocol derived by QueryProtocolName and adds a component card table. Page paths use colons
 * where the component name has dots.
 */
namespace Zalnovel.Ide.Plugins.TaskManagement.Actions
{
    using System.IO;
    using System.Text;
    using Zalnovel.Ide.Core;

    public class CreateDocumentationPagesAction : BackgroundActionBase
    {
        private readonly string FTemporaryFile;
        private readonly string FEnvPath;
        /// <summary>
        /// User and password are joined by one space, so they reach the upload tool as two separate
        /// arguments.
        /// </summary>
        private readonly string FCreditionals;
        private readonly string FComponentName;
        private readonly string FGoal;

        public CreateDocumentationPagesAction(string componentName, string goal, IIdeController controller)
        {
            Name = "Создание страницы документации";
            FComponentName = componentName;
            FGoal = goal;
            StagesCount = 2;
            // The temporary file name is fixed at construction, so repeated runs of the same
            // action reuse one path.
            FTemporaryFile = controller.QueryTemporaryFileName("wiki");
            FEnvPath = controller.QueryOption("EnvPath");
            FCreditionals = controller.QueryOption("WikiUser") + " " + controller.QueryOption("WikiPassword");
        }

        protected override void Run()
        {
            Details = FComponentName;
            // Needed because the writer below opens the file with CreateNew, which throws if the
            // file already exists.
            if (File.Exists(FTemporaryFile))
                File.Delete(FTemporaryFile);
            CreateWikiFrontEnd(FComponentName, FGoal);
        }

        private void CreateWikiFrontEnd(string componentName, string target)
        {
            // The using block closes the file before the upload tool is started and reads it.
            using (var stream = new StreamWriter(File.Open(FTemporaryFile, FileMode.CreateNew), Encoding.GetEncoding(1251)))
            {
                // Добавление заголовка страницы
                stream.WriteLine("====== {0} ======", componentName);
                // Names under Eldavel.InterchangeFormats get the protocol page layout; every
                // other name gets the module layout.
                if (componentName.StartsWith("Eldavel.InterchangeFormats"))
                {                                               
                    // Назначение
                    stream.WriteLine("Тип компонента: протокол");
                    stream.WriteLine("");
                    stream.WriteLine("===== Назначение протокола =====");
                    stream.WriteLine("");
                    // Сценарии использования 
                    stream.WriteLine("===== Сценарии использования =====");
                    // Dots become colons to form the wiki page path; for example, A.B.C gives
                    // productlist:A:B:C.
                    stream.WriteLine("  * [[ulr:productlist:{0}:Scenarious:G1]] ",
                        componentName.Replace(".", ":"));
                    stream.WriteLine("");
                    // The double braces are passed as arguments rather than written in the format
                    // string, because String.Format would turn {{ in the format into a single {.
                    stream.WriteLine("{0}section>ulr:productlist:{1}:scenarious:G1#главные_цели&noheader&noeditbtn{2}", "{{"	/*}}*/, 
                        componentName.Replace(".", ":"), // компонент
                        "}}"														     /* keep open curly braces intact */
                         ); 
                    stream.WriteLine("");

                    // Чек-лист
                    stream.WriteLine("===== Чек-лист =====");
                    stream.WriteLine("  * [[ulr:productlist:{0}:CheckList:G1]] ",
                        componentName.Replace(".", ":"));
                    stream.WriteLine("");
                
                    // История цели
                    stream.WriteLine("===== История работы над протоколом =====");
                    stream.WriteLine("  * [[ulr:goal:cpp:{0}]] ",
                        target);
                    stream.WriteLine("");
                
                    // Поколения протокола
                    stream.WriteLine("===== Поколения протокола =====");
                    stream.WriteLine("  * [[ulr:productlist:{0}:G1]] ",
                        componentName.Replace(".", ":"));
                }
                else
                {
                    // Назначение
                    stream.WriteLine("Тип компонента: модуль");
                    stream.WriteLine("");
                    stream.WriteLine("===== Назначение =====");
                    stream.WriteLine("");

                    // Реализуемые протоколы
                    stream.WriteLine("===== Реализуемые протоколы =====");
                    // The protocol link is built from the module's own name with its leading
                    // prefix removed. For example, a name that reduces to Net.Http links to
                    // ...InterchangeFormats:Net:Http.
                    stream.WriteLine("  * [[ulr:productlist:Eldavel:InterchangeFormats:{0}]]",
                        QueryProtocolName(componentName).Replace(".", ":"));

                    // Сценарии использования 
                    stream.WriteLine("===== Сценарии использования =====");
                    stream.WriteLine("  * [[ulr:productlist:Eldavel:InterchangeFormats:{0}:Scenarious:G1]] ",
                        QueryProtocolName(componentName).Replace(".", ":"));
                    stream.WriteLine("");
                    stream.WriteLine("{0}section>ulr:productlist:eldavel:interchangeformats:{1}:scenarious:G1#главные_цели&noheader&noeditbtn{2}", "{{"	/* {{ */, 
                        QueryProtocolName(componentName).Replace(".", ":"), // протокол
                        "}}"														     /* keep open curly braces intact */
                         ); 
                    stream.WriteLine("");

                    // Чек-лист
                    stream.WriteLine("===== Чек-лист =====");
                    stream.WriteLine("  * [[ulr:productlist:eldavel:interchangeformats:{0}:CheckList:G1]] ",
                        QueryProtocolName(componentName).Replace(".", ":"));
                    stream.WriteLine("");

                    // Карточка объекта
                    stream.WriteLine("===== Карточка компонента =====");
                    stream.WriteLine("");
                    // This single-argument WriteLine does no formatting, so the braces in the
                    // table markup are written as they are.
                    stream.WriteLine("{| style=\"background:White; color:black;\" width=\"900\"");
                    stream.WriteLine("|- ");
                    stream.WriteLine("! style=\"background:White; border-bottom-color:White; \" colspan=\"2\" | [[ulr:productlist:{0}]]", 
                        componentName.Replace(".", ":"));
                    stream.WriteLine("|- ");
                    stream.WriteLine("| style=\"background:White; border-top-color:White; border-right-color:White;\" |");
                    // The right cell holds a section reference to the goal's shortstatus page. The
                    // braces are again supplied as arguments so they survive formatting.
                    stream.WriteLine("| style=\"background:White; border-top-color:White; \" | {0}section>ulr:goal:cpp:{1}:shortstatus&noheader&noeditbtn{2}", "{{"	/* {{ */, 
                        target, // цель 
                        "}}"														     /* keep open curly braces intact */
                         ); 
                    stream.WriteLine("|}");
                    stream.WriteLine("");

                    // История цели
                    stream.WriteLine("===== История работы над модулем =====");
                    stream.WriteLine("  * [[ulr:goal:cpp:{0}]] ",
                        target);
                    stream.WriteLine("");

                    // документация
                    stream.WriteLine("===== Документация =====");
                    stream.WriteLine("  * [[ulr:productlist:{0}:{1}:docs]]",
                        componentName.Replace(".", ":"), target);
                    stream.WriteLine("");
                
                    // Поколения модуля
                    stream.WriteLine("===== Поколения модуля =====");
                    stream.WriteLine("  * [[ulr:productlist:{0}:G1]] ",
                        componentName.Replace(".", ":"));
                }
            }

            // Stage advances once the page file is complete and closed, before the upload.
            ++Stage;
            
            var tool = Path.Combine(FEnvPath, "WikiJet.exe");
            // Arguments in order: page name, quoted temporary file path, then user and password.
            var parameters = "ulr:productlist:" + componentName.Replace(".", ":") + " \"" + FTemporaryFile + "\" " + FCreditionals;
            RunCommandLine(tool, parameters, FEnvPath);
        }

        /// <summary>
        /// Removes the leading prefix "Eldavel.Framework." or "Eldavel.". For example,
        /// Eldavel.Framework.X.Y gives X.Y.
        /// </summary>
        private static string QueryProtocolName(string p)
        {
            // The longer prefix is tested first, because any name with it also starts with the
            // shorter one, and that would leave Framework. in the result. 18 and 8 are the lengths
            // of the two prefixes.
            if (p.StartsWith("Eldavel.Framework."))
                return p.Substring(18);
            else if (p.StartsWith("Eldavel."))
                return p.Substring(8);
            else 
                return p;
        }
    }
}

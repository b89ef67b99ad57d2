/**********************************************************
 * Пространство имен: Zalnovel
 * Модуль: TemplateDescriptor.cs
 * Описание: Модуль представляет тип конструкции реестра как шаблона
**********************************************************/
using Zalnovel.Model;

namespace Zalnovel.Generator.Core
{   
    /// <summary>
    /// Класс представляет тип конструкции реестра как шаблона.
    /// </summary>
    public class TemplateDescriptor : Entity
    {
        /// <summary>
        /// Path to the template file.
        /// </summary>
        private string FRootPath;
        /// <summary>
        /// Group this template belongs to.
        /// </summary>
        private GroupDescriptor FParentGroup;
        private IRegistryKey FRepository;

        /// <summary>Путь к файлу шаблона</summary>
        public string RootPath
        {
            set
            {
                FRootPath = value;
            }
            get
            {
                return FRootPath;
            }
        }

        /// <summary>Родительская группа конструкций</summary>
        public GroupDescriptor ParentGroup
        {
            set
            {
                FParentGroup = value;
            }
            get
            {
                return FParentGroup;
            }
        }

        /// <summary>
        /// Registry subtree for this template; it is held as a reference, not copied.
        /// </summary>
        public IRegistryKey Repository
        {
            get { return FRepository; }
            set { FRepository = value; }
        }
    }
}

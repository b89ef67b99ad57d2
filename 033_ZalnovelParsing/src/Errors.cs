/*
 * Holds diagnostic message texts, each starting with its own code. MetaTextParser reports E0000001
 * for odd indentation, E0000002 for over-deep indentation, E0000007 after a blank line and
 * E0000032 with a duplicate-key suffix. Only E0000004 ends in a trailing space.
 */
namespace Zalnovel.Parsing
{
    public static class Errors
    {
        public const string E0000001 = "E0000001 Нарушение формата UniText (нечетный отступ).";
        public const string E0000002 = "E0000002 Нарушение формата UniText (ошибка в иерархии - слишком большой отступ).";
        public const string E0000003 = "E0000003 Необходимо указать инструкцию.";
        public const string E0000004 = "E0000004 Неопознанная инструкция ";
        public const string E0000005 = "E0000005 Ошибка формата инструкции Receive - следует указать сообщение для приема.";
        public const string E0000006 = "E0000006 Ошибка формата инструкции Receive - указано неверное число сообщений для приема.";
        public const string E0000007 = "E0000007 Нарушение формата UniText (разрыв в теле скрипта. Инструкции далее исполняться не будут).";
        public const string E0000032 = "E0000032 Нарушение формата UniText";
    }
}

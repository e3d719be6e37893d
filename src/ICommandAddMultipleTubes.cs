/*
 * Add-tube command contract extended with a name prefix, a tube count, a start index and an index
 * format string.
 */
#region using


#endregion

namespace EldaTec
{
    public interface ICommandAddMultipleTubes : ICommand_AddTube
    {
        string NamePrefix { get; set; }

        int Count { get; set; }

        int StartIndex { get; set; }

        string IndexFormatStyle { get; set; }
    }
}

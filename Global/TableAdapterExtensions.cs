/*
 * Declares four classes that have no members and add no behavior.
 */
namespace Global
{
    public class vwErrorsSQLTableAdapterExtensions
    {
    }

    public class vwErrorsTableAdapterExtensions
    {
    }

    public class vwFilesTableAdapterExtensions
    {
    }

    public class vwFilesSQLTableAdapterExtensions
    {
    }
}

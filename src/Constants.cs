namespace Privevex.Noah.ActionConverters
{
    partial class Constants
    {
    }
}

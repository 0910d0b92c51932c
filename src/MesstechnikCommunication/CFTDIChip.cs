/*
 * Declares CFTDIChip, an internal class with no fields or methods.
 */
namespace MesstechnikCommunication
{
    class CFTDIChip
    {
    }
}

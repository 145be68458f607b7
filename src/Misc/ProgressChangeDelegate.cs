/*
 * Declares ProgressChangeDelegate: a double Persentage plus a ref Cancel flag the handler can set.
 */
namespace MA.Misc
{
    public delegate void ProgressChangeDelegate(double Persentage, ref bool Cancel);
}

/*
 * Declares Completedelegate, a delegate type taking no arguments and returning nothing.
 */
namespace MA.Misc
{
    public delegate void Completedelegate();
}

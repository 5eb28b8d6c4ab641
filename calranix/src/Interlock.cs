/*
 * Defines a two-valued interlock state, either LOCKED or UNLOCKED.
 */
namespace calranix
{
    public enum Interlock { LOCKED, UNLOCKED };
}

/*
 * Defines a three-valued button state: ON, OFF, or IND.
 */
namespace calranix
{
    public enum ButtonState { ON, OFF, IND };
}

/*
 * None followed by five colour levels, with values 0 to 5 in declaration order.
 */
namespace IRwin.Models
{
    public enum FilterLevel
    {
        None,
        Green,
        Yellow,
        Orange,
        Red,
        Purple
    }
}

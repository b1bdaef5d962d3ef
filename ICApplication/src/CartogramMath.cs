/*
 * Declares a class whose only member is an empty parameterless constructor.
 */
using Purple.Math;

namespace ICApplication
{
  public class CartogramMath
  {
    public CartogramMath()
    {
    }
  }
}

/*
 * Adds a Z value and a shadow visibility flag to a GraphicItem.
 */
namespace WinFormsUtil
{
  public class GraphicShadowItem : GraphicItem
  {
    private int z;
    private bool shadowVisible;

    public int Z { get { return z; } set { z = value; } }
    public bool ShadowVisible { get { return shadowVisible; } set { shadowVisible = value; } }
  }
}

/*
 * Filter settings that decide whether a path or pen stroke matches. A null path-type array, an
 * empty pen type or an unset stroke color each act as a wildcard that matches everything, while a
 * set value must match exactly.
 */
namespace CraftingDocumentNS
{
  public class CraftingParameters 
  {
    public CraftingDocumentRGB? MaterialColor;
    public CraftingPathType[] PathTypes;
    public string PenType;
    public CraftingDocumentRGB? StrokeColor;
    public bool HasAcceptedPathType(CraftingPathType pathType) => PathTypes == null || PathTypes.Contains(pathType);

    /// <summary>
    /// Unlike HasAcceptedPathType, a null list rejects here: this is true only when the list
    /// includes pen and the queried type is pen.
    /// </summary>
    public bool IsPenPathType(CraftingPathType pathType)
    {
      if (PathTypes == null)
        return false;
      if(!PathTypes.Contains(CraftingPathType.pen))
        return false;
      if(pathType != CraftingPathType.pen)
        return false;
      return true;
    }

    public bool PenPathIsType(string penType)
    {
      if (string.IsNullOrEmpty(this.PenType)) // if we are searching for a particular pen not set then all match
        return true;
      if (PenType.Equals(penType))
        return true;
      return false;
    }

    public bool PenPathIsColor(CraftingDocumentRGB? penColor)
    {
      if (!StrokeColor.HasValue) // if not set all match
        return true;
      if (penColor.HasValue)
        if (StrokeColor.Value.Equals(penColor.Value))
          return true;
      return false;
    }
  }
}

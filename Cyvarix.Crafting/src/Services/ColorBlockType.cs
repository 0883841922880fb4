/*
 * Names the five kinds of color block, such as cutting, thread or ribbon.
 */
namespace Cyvarix.Crafting.Services;

public enum ColorBlockType
{
    cutting,
    thread,
    felting,
    basting,
    ribbon,
}//ENUM


/*
 * Pairs the send data for a left tool and a right tool with display text and a cutting status for
 * one path. Most getters read RightToolData first and fall back to LeftToolData. When both are
 * null they return 0 or ToolAttachment.None. The min and max setters write to the same side those
 * getters would read. The pen methods touch only the left data, while GetCuttingSpeed,
 * SetCuttingSpeed and SetCuttingForce touch only the right. CraftingPathSendData is a class, so
 * every setter changes the referenced instance itself, and any other holder of that object sees
 * the new value.
 */
namespace Cyvarix.Crafting.ViewModels;

public class CraftingPathSendStatus
{
    public CraftingPathSendData LeftToolData;
    public string LeftToolText;
    public CraftingPathSendData RightToolData;
    public string RightToolText;

    public CuttingStatusEnum PathStatus;

    /// <summary>
    /// Returns true only when the left data exists and its nullable PenColor holds a value. A null
    /// check on the data alone is not enough.
    /// </summary>
    public bool LeftToolHasColor()
    {
        if (LeftToolData == null)
        {
            return false;
        }

        if (!LeftToolData.PenColor.HasValue)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns Colors.Transparent in exactly the cases where LeftToolHasColor returns false.
    /// Otherwise it parses the pen color's Hex string with Color.FromArgb.
    /// </summary>
    public Microsoft.Maui.Graphics.Color LeftToolColor()
    {
        var defaultColor = Microsoft.Maui.Graphics.Colors.Transparent;
        if (LeftToolData == null)
        {
            return defaultColor;
        }

        if (!LeftToolData.PenColor.HasValue)
        {
            return defaultColor;
        }

        return Microsoft.Maui.Graphics.Color.FromArgb(LeftToolData.PenColor.Value.Hex);
    }

    /// <summary>
    /// The right tool takes priority. For example, with Pen on the left and Blade_45 on the right,
    /// this returns the blade's code 0, and GetToolOffsetInMm returns 0.25.
    /// </summary>
    public int GetToolType()
    {
        if (RightToolData != null)
        {
            return RightToolData.GetToolType();
        }

        if (LeftToolData != null)
        {
            return LeftToolData.GetToolType();
        }

        return 0;
    }

    public float GetToolOffsetInMm()
    {
        if (RightToolData != null)
        {
            return RightToolData.GetToolOffsetInMm();
        }

        if (LeftToolData != null)
        {
            return LeftToolData.GetToolOffsetInMm();
        }

        return 0;
    }

    /// <summary>
    /// Falls back to the left tool's Force when there is no right tool, so with only a pen loaded
    /// this returns the pen force.
    /// </summary>
    public int GetCuttingForce()
    {
        if (RightToolData != null)
        {
            return RightToolData.Force;
        }

        if (LeftToolData != null)
        {
            return LeftToolData.Force;
        }

        return 0;
    }

    //Get the force for the pen
    public int GetForcePen()
    {
        if (LeftToolData != null)
        {
            return LeftToolData.Force;
        }

        return 0;
    }

    //Set the force for the pen
    public void SetForcePen(int force)
    {
        if (LeftToolData != null)
        {
            LeftToolData.Force = force;
        }
    }

    /// <summary>
    /// Reads only the left tool and returns 0 when it is null, even if a right tool exists.
    /// </summary>
    public int GetSpeedPen()
    {
        if (LeftToolData != null)
        {
            return LeftToolData.Speed;
        }

        return 0;
    }

    public void SetSpeedPen(int speed)
    {
        if (LeftToolData != null)
        {
            LeftToolData.Speed = speed;
        }
    }

    /// <summary>
    /// Unlike GetCuttingForce, there is no fallback to the left tool, so with only a left tool this
    /// returns 0.
    /// </summary>
    public int GetCuttingSpeed()
    {
        if (RightToolData != null)
        {
            return RightToolData.Speed;
        }

        return 0;
    }

    /// <summary>
    /// Does nothing when there is no right tool, so the value is dropped rather than stored on the
    /// left tool.
    /// </summary>
    public void SetCuttingSpeed(int speed)
    {
        if (RightToolData != null)
        {
            RightToolData.Speed = speed;
        }
    }

    public void SetCuttingForce(int force)
    {
        if (RightToolData != null)
        {
            RightToolData.Force = force;
        }
    }

    public int GetMinForce()
    {
        if (RightToolData != null)
        {
            return RightToolData.MinForce;
        }

        if (LeftToolData != null)
        {
            return LeftToolData.MinForce;
        }

        return 0;
    }

    /// <summary>
    /// Because of the else-if, only one side is written. With both tools present, the left tool's
    /// MinForce stays unchanged. The other min and max setters follow the same rule.
    /// </summary>
    public void SetMinForce(int force)
    {
        if (RightToolData != null)
        {
            RightToolData.MinForce = force;
        }
        else if (LeftToolData != null)
        {
            LeftToolData.MinForce = force;
        }
    }

    public int GetMaxForce()
    {
        if (RightToolData != null)
        {
            return RightToolData.MaxForce;
        }

        if (LeftToolData != null)
        {
            return LeftToolData.MaxForce;
        }

        return 0;
    }

    public void SetMaxForce(int force)
    {
        if (RightToolData != null)
        {
            RightToolData.MaxForce = force;
        }
        else if (LeftToolData != null)
        {
            LeftToolData.MaxForce = force;
        }
    }

    public int GetMinSpeed()
    {
        if (RightToolData != null)
        {
            return RightToolData.MinSpeed;
        }

        if (LeftToolData != null)
        {
            return LeftToolData.MinSpeed;
        }

        return 0;
    }

    public void SetMinSpeed(int force)
    {
        if (RightToolData != null)
        {
            RightToolData.MinSpeed = force;
        }
        else if (LeftToolData != null)
        {
            LeftToolData.MinSpeed = force;
        }
    }

    public int GetMaxSpeed()
    {
        if (RightToolData != null)
        {
            return RightToolData.MaxSpeed;
        }

        if (LeftToolData != null)
        {
            return LeftToolData.MaxSpeed;
        }

        return 0;
    }

    public void SetMaxSpeed(int force)
    {
        if (RightToolData != null)
        {
            RightToolData.MaxSpeed = force;
        }
        else if (LeftToolData != null)
        {
            LeftToolData.MaxSpeed = force;
        }
    }

    /// <summary>
    /// With both tools present this reports the right-hand tool. GetPen is the way to get the left
    /// one.
    /// </summary>
    public ToolAttachment GetToolName()
    {
        if (RightToolData != null)
        {
            return RightToolData.Tool;
        }

        if (LeftToolData != null)
        {
            return LeftToolData.Tool;
        }

        return ToolAttachment.None;
    }

    //Returns the pen tool
    public ToolAttachment GetPen()
    {
        // Unlike GetToolName, this never looks at the right tool.
        if (LeftToolData != null)
        {
            return LeftToolData.Tool;
        }
        return ToolAttachment.None;
    }
}

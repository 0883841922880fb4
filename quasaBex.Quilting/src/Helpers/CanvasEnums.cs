namespace quasaBex.Quilting.Helpers;

public enum MenuButtons { None, Home, Save, Templates, BlockDesign, Fabrics, MultipleSelect, SelectRect, ZoomRect, ZoomFlyout, Pan, Help }

public enum ZoomSelectionStatus { Inactive, Active, Selected }

public enum LongPressButton { Minus, Plus }

/// <summary>How the canvas shows the quilt: with fabric textures (default) or as plain colours.</summary>
public enum ViewMode { Texture, Color }

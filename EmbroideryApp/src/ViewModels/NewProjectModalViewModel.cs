/*
 * Holds a new project's width and height in millimetres, and names the pages of project
 * preparation.
 */
using EmbroideryApp.Models;
using EmbroideryApp.Resources.Localizations;
using EmbroideryApp.Services;
using EmbroideryApp.Utils;

namespace EmbroideryApp.ViewModels;

internal struct NewProjectSize
{
    public float WidthInMm;
    public float HeightInMm;
}

public enum PrepareProjectPage
{
    Mat,
    MaterialType,
}

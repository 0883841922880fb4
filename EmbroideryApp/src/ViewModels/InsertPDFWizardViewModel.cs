/*
 * Enumerations for the insert-PDF wizard's page steps and for which pages of the PDF to take.
 */
using EmbroideryApp.Models;

namespace EmbroideryApp.ViewModels;

public enum InsertPDFWizardPageStep
{
    InsertImageOptions,
    InsertImagePrintAndCut,
    InsertImagePenToPaths,
    InsertImageRemoveBackground,
    InsertImageCutToPaths
}

public enum SelectedInsertPDFEnum
{
    All,
    CurrentPage,
    From,
    To,
    Range
}

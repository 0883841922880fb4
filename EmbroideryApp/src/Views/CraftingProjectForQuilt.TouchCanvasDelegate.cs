using ColorPicker.Models;
using EmbroideryApp.Mats;
using EmbroideryApp.Resources;
using miVA.Core;
using miVA.Core.Logging;
using Mopups.Services;
using quasaBex.Graphics;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Formats.Tar;
using System.IO.Compression;

namespace EmbroideryApp.Views;

public partial class CraftingProjectForQuilt : ContentPage, ITouchCanvasViewHandlerDelegate {
}

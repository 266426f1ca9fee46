using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;

namespace Prefab.App.Globals;

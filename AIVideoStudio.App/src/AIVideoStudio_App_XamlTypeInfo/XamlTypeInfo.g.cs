using global::System;
using global::System.Collections;
using global::System.Collections.Concurrent;
using global::System.Collections.Generic;
using global::System.Collections.ObjectModel;
using global::System.Collections.Specialized;
using global::System.ComponentModel;
using global::System.Diagnostics;
using global::System.IO;
using global::System.Linq;
using global::System.Numerics;
using global::System.Runtime.InteropServices;
using global::System.Text;
using global::Windows.Foundation;
using global::Windows.Foundation.Collections;
using global::Microsoft.UI.Xaml;
using global::Microsoft.UI.Xaml.Automation;
using global::Microsoft.UI.Xaml.Automation.Peers;
using global::Microsoft.UI.Xaml.Controls;
using global::Microsoft.UI.Xaml.Controls.Primitives;
using global::Microsoft.UI.Xaml.Data;
using global::Microsoft.UI.Xaml.Documents;
using global::Microsoft.UI.Xaml.Input;
using global::Microsoft.UI.Xaml.Interop;
using global::Microsoft.UI.Xaml.Markup;
using global::Microsoft.UI.Xaml.Media;
using global::Microsoft.UI.Xaml.Media.Animation;
using global::Microsoft.UI.Xaml.Navigation;
using global::Microsoft.UI.Xaml.Shapes;

using static global::Microsoft.UI.Xaml.Markup.XamlBindingHelper;

namespace AIVideoStudio.App.AIVideoStudio_App_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_116_NavigationViewSelectionFollowsFocus()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus).TypeHandle);
        }

        private void StaticInitializer_117_NavigationViewShoulderNavigationEnabled()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled).TypeHandle);
        }

        private void StaticInitializer_118_NavigationViewTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings).TypeHandle);
        }

        private void StaticInitializer_119_NavigationViewItemHeader()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemHeader).TypeHandle);
        }

        private void StaticInitializer_120_NavigationViewItemBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase).TypeHandle);
        }

        private void StaticInitializer_121_NavigationViewItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItem).TypeHandle);
        }

        private void StaticInitializer_123_InfoBadge()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBadge).TypeHandle);
        }

        private void StaticInitializer_124_NavigationViewItemSeparator()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemSeparator).TypeHandle);
        }

        private void StaticInitializer_125_GuidedHelpPanel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Controls.GuidedHelpPanel).TypeHandle);
        }

        private void StaticInitializer_126_ShellPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.ShellPage).TypeHandle);
        }

        private void StaticInitializer_127_RadioMenuFlyoutItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem).TypeHandle);
        }

        private void StaticInitializer_130_StudioPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.StudioPage).TypeHandle);
        }

        private void StaticInitializer_131_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Pages.StudioTaskChip>).TypeHandle);
        }

        private void StaticInitializer_132_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::AIVideoStudio.App.Pages.StudioTaskChip>).TypeHandle);
        }

        private void StaticInitializer_133_StudioTaskChip()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.StudioTaskChip).TypeHandle);
        }

        private void StaticInitializer_134_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.ViewModels.StudioMaterialTile>).TypeHandle);
        }

        private void StaticInitializer_135_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::AIVideoStudio.App.ViewModels.StudioMaterialTile>).TypeHandle);
        }

        private void StaticInitializer_136_StudioMaterialTile()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.ViewModels.StudioMaterialTile).TypeHandle);
        }

        private void StaticInitializer_137_ExtraImageSlot()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.ViewModels.ExtraImageSlot).TypeHandle);
        }

        private void StaticInitializer_138_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.ViewModels.StudioStyleTile>).TypeHandle);
        }

        private void StaticInitializer_139_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::AIVideoStudio.App.ViewModels.StudioStyleTile>).TypeHandle);
        }

        private void StaticInitializer_140_StudioStyleTile()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.ViewModels.StudioStyleTile).TypeHandle);
        }

        private void StaticInitializer_141_StyleLibraryStyle()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.Core.Services.StyleLibraryStyle).TypeHandle);
        }

        private void StaticInitializer_142_PublicStyle()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.Core.Services.PublicStyle).TypeHandle);
        }

        private void StaticInitializer_143_PhotoStyleReference()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.Core.Models.PhotoStyleReference).TypeHandle);
        }

        private void StaticInitializer_144_IReadOnlyList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IReadOnlyList<string>).TypeHandle);
        }

        private void StaticInitializer_145_ShootBodyMetrics()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.Core.Models.ShootBodyMetrics).TypeHandle);
        }

        private void StaticInitializer_146_Nullable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<global::AIVideoStudio.Core.Services.CaptureLook>).TypeHandle);
        }

        private void StaticInitializer_147_CaptureLook()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.Core.Services.CaptureLook).TypeHandle);
        }

        private void StaticInitializer_148_StyleLibraryPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.StyleLibraryPage).TypeHandle);
        }

        private void StaticInitializer_149_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::AIVideoStudio.App.Pages.StyleLibraryCard>).TypeHandle);
        }

        private void StaticInitializer_150_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::AIVideoStudio.App.Pages.StyleLibraryCard>).TypeHandle);
        }

        private void StaticInitializer_151_StyleLibraryCard()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.StyleLibraryCard).TypeHandle);
        }

        private void StaticInitializer_152_StyleLibraryItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.Core.Services.StyleLibraryItem).TypeHandle);
        }

        private void StaticInitializer_153_StyleLibraryBoard()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.Core.Services.StyleLibraryBoard).TypeHandle);
        }

        private void StaticInitializer_154_SubaccountsPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoStudio.App.Pages.SubaccountsPage).TypeHandle);
        }

        private void StaticInitializer_155_Byte()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(byte).TypeHandle);
        }

        private void StaticInitializer_156_CornerRadius()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.CornerRadius).TypeHandle);
        }

        private void StaticInitializer_157_RadialGradientBrush()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Media.RadialGradientBrush).TypeHandle);
        }

        private void StaticInitializer_159_IObservableVector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.Foundation.Collections.IObservableVector<global::Microsoft.UI.Xaml.Media.GradientStop>).TypeHandle);
        }

        private void StaticInitializer_162_CompositionColorSpace()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Composition.CompositionColorSpace).TypeHandle);
        }

        private void StaticInitializer_167_TreeViewNode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode).TypeHandle);
        }

        private void StaticInitializer_168_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>).TypeHandle);
        }

        private void MapAdd_0_XamlControlsResources(object instance, object key, object item)
        {
            global::System.Collections.Generic.IDictionary<object, object> collection = (global::System.Collections.Generic.IDictionary<object, object>)instance;
            object key0 = key;
            object item0 = item;
            collection.Add(key0, item0);
        }

        private void VectorAdd_85_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.ModelLibraryCard> collection = (global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.ModelLibraryCard>)instance;
            global::AIVideoStudio.App.Pages.ModelLibraryCard item0 = (global::AIVideoStudio.App.Pages.ModelLibraryCard)item;
            collection.Add(item0);
        }

        private void VectorAdd_86_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.ModelLibraryCard> collection = (global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.ModelLibraryCard>)instance;
            global::AIVideoStudio.App.Pages.ModelLibraryCard item0 = (global::AIVideoStudio.App.Pages.ModelLibraryCard)item;
            collection.Add(item0);
        }

        private void VectorAdd_94_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.OotdSceneCard> collection = (global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.OotdSceneCard>)instance;
            global::AIVideoStudio.App.Pages.OotdSceneCard item0 = (global::AIVideoStudio.App.Pages.OotdSceneCard)item;
            collection.Add(item0);
        }

        private void VectorAdd_95_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.OotdSceneCard> collection = (global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.OotdSceneCard>)instance;
            global::AIVideoStudio.App.Pages.OotdSceneCard item0 = (global::AIVideoStudio.App.Pages.OotdSceneCard)item;
            collection.Add(item0);
        }

        private void VectorAdd_98_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.OotdAssetItem> collection = (global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.OotdAssetItem>)instance;
            global::AIVideoStudio.App.Pages.OotdAssetItem item0 = (global::AIVideoStudio.App.Pages.OotdAssetItem)item;
            collection.Add(item0);
        }

        private void VectorAdd_99_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.OotdAssetItem> collection = (global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.OotdAssetItem>)instance;
            global::AIVideoStudio.App.Pages.OotdAssetItem item0 = (global::AIVideoStudio.App.Pages.OotdAssetItem)item;
            collection.Add(item0);
        }

        private void VectorAdd_111_IList(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<object> collection = (global::System.Collections.Generic.ICollection<object>)instance;
            object item0 = item;
            collection.Add(item0);
        }

        private void VectorAdd_131_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.StudioTaskChip> collection = (global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.StudioTaskChip>)instance;
            global::AIVideoStudio.App.Pages.StudioTaskChip item0 = (global::AIVideoStudio.App.Pages.StudioTaskChip)item;
            collection.Add(item0);
        }

        private void VectorAdd_132_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.StudioTaskChip> collection = (global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.StudioTaskChip>)instance;
            global::AIVideoStudio.App.Pages.StudioTaskChip item0 = (global::AIVideoStudio.App.Pages.StudioTaskChip)item;
            collection.Add(item0);
        }

        private void VectorAdd_134_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.ViewModels.StudioMaterialTile> collection = (global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.ViewModels.StudioMaterialTile>)instance;
            global::AIVideoStudio.App.ViewModels.StudioMaterialTile item0 = (global::AIVideoStudio.App.ViewModels.StudioMaterialTile)item;
            collection.Add(item0);
        }

        private void VectorAdd_135_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.ViewModels.StudioMaterialTile> collection = (global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.ViewModels.StudioMaterialTile>)instance;
            global::AIVideoStudio.App.ViewModels.StudioMaterialTile item0 = (global::AIVideoStudio.App.ViewModels.StudioMaterialTile)item;
            collection.Add(item0);
        }

        private void VectorAdd_138_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.ViewModels.StudioStyleTile> collection = (global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.ViewModels.StudioStyleTile>)instance;
            global::AIVideoStudio.App.ViewModels.StudioStyleTile item0 = (global::AIVideoStudio.App.ViewModels.StudioStyleTile)item;
            collection.Add(item0);
        }

        private void VectorAdd_139_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.ViewModels.StudioStyleTile> collection = (global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.ViewModels.StudioStyleTile>)instance;
            global::AIVideoStudio.App.ViewModels.StudioStyleTile item0 = (global::AIVideoStudio.App.ViewModels.StudioStyleTile)item;
            collection.Add(item0);
        }

        private void VectorAdd_149_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.StyleLibraryCard> collection = (global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.StyleLibraryCard>)instance;
            global::AIVideoStudio.App.Pages.StyleLibraryCard item0 = (global::AIVideoStudio.App.Pages.StyleLibraryCard)item;
            collection.Add(item0);
        }

        private void VectorAdd_150_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.StyleLibraryCard> collection = (global::System.Collections.Generic.ICollection<global::AIVideoStudio.App.Pages.StyleLibraryCard>)instance;
            global::AIVideoStudio.App.Pages.StyleLibraryCard item0 = (global::AIVideoStudio.App.Pages.StyleLibraryCard)item;
            collection.Add(item0);
        }

        private void VectorAdd_159_IObservableVector(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Media.GradientStop> collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Media.GradientStop>)instance;
            global::Microsoft.UI.Xaml.Media.GradientStop item0 = (global::Microsoft.UI.Xaml.Media.GradientStop)item;
            collection.Add(item0);
        }

        private void VectorAdd_168_IList(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode> collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode>)instance;
            global::Microsoft.UI.Xaml.Controls.TreeViewNode item0 = (global::Microsoft.UI.Xaml.Controls.TreeViewNode)item;
            collection.Add(item0);
        }

    }
}

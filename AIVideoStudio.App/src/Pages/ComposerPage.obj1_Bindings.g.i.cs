#pragma warning disable 1591
//------------------------------------------------------------------------------
// The part of ComposerPage_obj1_Bindings that the XAML compiler generates beside its Update_
// methods (ComposerPage.ComposerPage_obj1_Bindings.cs, ComposerPage.ProductVideoBindings.cs): Connect for the
// bound elements, the root updates that hand each bound path to its Update_ method, and the
// listeners that repeat that when a property changes.
//------------------------------------------------------------------------------

namespace AIVideoStudio.App.Pages
{
    partial class ComposerPage
    {
        private partial class ComposerPage_obj1_Bindings
        {
            public void Connect(int connectionId, global::System.Object target)
            {
                switch(connectionId)
                {
                case 10: this.obj10 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 11: this.obj11 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 12: this.obj12 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 13: this.obj13 = (global::Microsoft.UI.Xaml.Controls.ProgressRing)target; break;
                case 14: this.obj14 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 15: this.obj15 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 16: this.obj16 = (global::Microsoft.UI.Xaml.Controls.ProgressBar)target; break;
                case 17: this.obj17 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 24: this.obj24 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 25: this.obj25 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 26: this.obj26 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 27: this.obj27 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 28: this.obj28 = (global::Microsoft.UI.Xaml.Controls.TextBox)target; this.obj28.LostFocus += (_, _) => this.UpdateTwoWay_28_Text(); break;
                case 29: this.obj29 = (global::Microsoft.UI.Xaml.Controls.NumberBox)target; this.obj29.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.NumberBox.ValueProperty, (_, _) => this.UpdateTwoWay_29_Value()); break;
                case 30: this.obj30 = (global::Microsoft.UI.Xaml.Controls.ComboBox)target; this.obj30.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (_, _) => this.UpdateTwoWay_30_SelectedIndex()); break;
                case 31: this.obj31 = (global::Microsoft.UI.Xaml.Controls.ComboBox)target; this.obj31.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (_, _) => this.UpdateTwoWay_31_SelectedIndex()); break;
                case 33: this.obj33 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 34: this.obj34 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 35: this.obj35 = (global::Microsoft.UI.Xaml.Controls.ComboBox)target; this.obj35.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (_, _) => this.UpdateTwoWay_35_SelectedIndex()); break;
                case 36: this.obj36 = (global::Microsoft.UI.Xaml.Controls.Viewbox)target; break;
                case 37: this.obj37 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 38: this.obj38 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 39: this.obj39 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 41: this.obj41 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 43: this.obj43 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 47: this.obj47 = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)target; break;
                case 49: this.obj49 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 50: this.obj50 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 51: this.obj51 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 52: this.obj52 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 53: this.obj53 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 54: this.obj54 = (global::Microsoft.UI.Xaml.Controls.ComboBox)target; this.obj54.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (_, _) => this.UpdateTwoWay_54_SelectedIndex()); break;
                case 55: this.obj55 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 58: this.obj58 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 59: this.obj59 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 60: this.obj60 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 61: this.obj61 = (global::Microsoft.UI.Xaml.Controls.Image)target; break;
                case 62: this.obj62 = (global::Microsoft.UI.Xaml.Controls.ComboBox)target; this.obj62.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (_, _) => this.UpdateTwoWay_62_SelectedIndex()); break;
                case 63: this.obj63 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 65: this.obj65 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 67: this.obj67 = (global::Microsoft.UI.Xaml.Controls.Expander)target; break;
                case 68: this.obj68 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 69: this.obj69 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 70: this.obj70 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 71: this.obj71 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 78: this.obj78 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 79: this.obj79 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 84: this.obj84 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 85: this.obj85 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 86: this.obj86 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 87: this.obj87 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 88: this.obj88 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 89: this.obj89 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 90: this.obj90 = (global::Microsoft.UI.Xaml.Controls.ToggleSwitch)target; this.obj90.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (_, _) => this.UpdateTwoWay_90_IsOn()); break;
                case 91: this.obj91 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 92: this.obj92 = (global::Microsoft.UI.Xaml.Controls.NumberBox)target; this.obj92.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.NumberBox.ValueProperty, (_, _) => this.UpdateTwoWay_92_Value()); break;
                case 93: this.obj93 = (global::Microsoft.UI.Xaml.Controls.ComboBox)target; this.obj93.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (_, _) => this.UpdateTwoWay_93_SelectedIndex()); break;
                case 94: this.obj94 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 95: this.obj95 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 98: this.obj98 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 99: this.obj99 = (global::Microsoft.UI.Xaml.Controls.Image)target; break;
                case 100: this.obj100 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 101: this.obj101 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 104: this.obj104 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 105: this.obj105 = (global::Microsoft.UI.Xaml.Controls.Image)target; break;
                case 106: this.obj106 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 107: this.obj107 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 110: this.obj110 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 111: this.obj111 = (global::Microsoft.UI.Xaml.Controls.Image)target; break;
                case 112: this.obj112 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 113: this.obj113 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 114: this.obj114 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 115: this.obj115 = (global::Microsoft.UI.Xaml.Controls.TextBox)target; this.obj115.LostFocus += (_, _) => this.UpdateTwoWay_115_Text(); break;
                case 116: this.obj116 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 120: this.obj120 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 121: this.obj121 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 122: this.obj122 = (global::Microsoft.UI.Xaml.Controls.GridView)target; break;
                case 128: this.obj128 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 132: this.obj132 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 133: this.obj133 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 134: this.obj134 = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)target; break;
                case 135: this.obj135 = (global::Microsoft.UI.Xaml.Controls.GridView)target; break;
                case 141: this.obj141 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 149: this.obj149 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 151: this.obj151 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 152: this.obj152 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 153: this.obj153 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 154: this.obj154 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 155: this.obj155 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 156: this.obj156 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 158: this.obj158 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 161: this.obj161 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 165: this.obj165 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 166: this.obj166 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 168: this.obj168 = (global::Microsoft.UI.Xaml.Controls.ComboBox)target; this.obj168.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (_, _) => this.UpdateTwoWay_168_SelectedIndex()); break;
                case 169: this.obj169 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; this.obj169.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton.IsCheckedProperty, (_, _) => this.UpdateTwoWay_169_IsChecked()); break;
                case 170: this.obj170 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; this.obj170.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton.IsCheckedProperty, (_, _) => this.UpdateTwoWay_170_IsChecked()); break;
                case 171: this.obj171 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 172: this.obj172 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 177: this.obj177 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 178: this.obj178 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 179: this.obj179 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 180: this.obj180 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 181: this.obj181 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 182: this.obj182 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 185: this.obj185 = (global::Microsoft.UI.Xaml.Controls.ProgressBar)target; break;
                case 186: this.obj186 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 187: this.obj187 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 188: this.obj188 = (global::Microsoft.UI.Xaml.Controls.ProgressBar)target; break;
                case 189: this.obj189 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 190: this.obj190 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 193: this.obj193 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 199: this.obj199 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 201: this.obj201 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 209: this.obj209 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 211: this.obj211 = (global::Microsoft.UI.Xaml.Controls.GridView)target; break;
                case 217: this.obj217 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 221: this.obj221 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 227: this.obj227 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 228: this.obj228 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; this.obj228.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton.IsCheckedProperty, (_, _) => this.UpdateTwoWay_228_IsChecked()); break;
                case 229: this.obj229 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; this.obj229.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton.IsCheckedProperty, (_, _) => this.UpdateTwoWay_229_IsChecked()); break;
                case 230: this.obj230 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 231: this.obj231 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 232: this.obj232 = (global::AIVideoStudio.App.Controls.LongVideoWorkspace)target; break;
                case 234: this.obj234 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 235: this.obj235 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 236: this.obj236 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 237: this.obj237 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 238: this.obj238 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 239: this.obj239 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 240: this.obj240 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 241: this.obj241 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 242: this.obj242 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 243: this.obj243 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 244: this.obj244 = (global::Microsoft.UI.Xaml.Controls.ComboBox)target; this.obj244.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (_, _) => this.UpdateTwoWay_244_SelectedIndex()); break;
                case 245: this.obj245 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 246: this.obj246 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 247: this.obj247 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 248: this.obj248 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 249: this.obj249 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 250: this.obj250 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 251: this.obj251 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 252: this.obj252 = (global::Microsoft.UI.Xaml.Controls.TextBox)target; this.obj252.LostFocus += (_, _) => this.UpdateTwoWay_252_Text(); break;
                case 253: this.obj253 = (global::Microsoft.UI.Xaml.Controls.ComboBox)target; this.obj253.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (_, _) => this.UpdateTwoWay_253_SelectedIndex()); break;
                case 254: this.obj254 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 255: this.obj255 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 258: this.obj258 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 259: this.obj259 = (global::Microsoft.UI.Xaml.Controls.CheckBox)target; this.obj259.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton.IsCheckedProperty, (_, _) => this.UpdateTwoWay_259_IsChecked()); break;
                case 260: this.obj260 = (global::Microsoft.UI.Xaml.Controls.ComboBox)target; this.obj260.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (_, _) => this.UpdateTwoWay_260_SelectedIndex()); break;
                case 261: this.obj261 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 262: this.obj262 = (global::Microsoft.UI.Xaml.Controls.ComboBox)target; this.obj262.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (_, _) => this.UpdateTwoWay_262_SelectedIndex()); break;
                case 263: this.obj263 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 265: this.obj265 = (global::Microsoft.UI.Xaml.Controls.ProgressBar)target; break;
                case 266: this.obj266 = (global::Microsoft.UI.Xaml.Controls.ProgressBar)target; break;
                case 272: this.obj272 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 274: this.obj274 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 276: this.obj276 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 277: this.obj277 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 278: this.obj278 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 279: this.obj279 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 280: this.obj280 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 281: this.obj281 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 282: this.obj282 = (global::Microsoft.UI.Xaml.Controls.Image)target; break;
                case 283: this.obj283 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 284: this.obj284 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 285: this.obj285 = (global::Microsoft.UI.Xaml.Controls.Image)target; break;
                case 286: this.obj286 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 287: this.obj287 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 288: this.obj288 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 289: this.obj289 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 291: this.obj291 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 292: this.obj292 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 293: this.obj293 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 294: this.obj294 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 295: this.obj295 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 296: this.obj296 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 297: this.obj297 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 303: this.obj303 = (global::Microsoft.UI.Xaml.Controls.Image)target; break;
                case 304: this.obj304 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 305: this.obj305 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 306: this.obj306 = (global::Microsoft.UI.Xaml.Controls.CheckBox)target; this.obj306.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton.IsCheckedProperty, (_, _) => this.UpdateTwoWay_306_IsChecked()); break;
                case 310: this.obj310 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 311: this.obj311 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 312: this.obj312 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 314: this.obj314 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 315: this.obj315 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 316: this.obj316 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 317: this.obj317 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 318: this.obj318 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 319: this.obj319 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 320: this.obj320 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 321: this.obj321 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 322: this.obj322 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 329: this.obj329 = (global::Microsoft.UI.Xaml.Controls.Image)target; break;
                case 330: this.obj330 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 331: this.obj331 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 332: this.obj332 = (global::Microsoft.UI.Xaml.Controls.CheckBox)target; this.obj332.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton.IsCheckedProperty, (_, _) => this.UpdateTwoWay_332_IsChecked()); break;
                case 333: this.obj333 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 334: this.obj334 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 335: this.obj335 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 336: this.obj336 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 337: this.obj337 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 338: this.obj338 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 339: this.obj339 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 340: this.obj340 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 341: this.obj341 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 342: this.obj342 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 343: this.obj343 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 344: this.obj344 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 345: this.obj345 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 346: this.obj346 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 347: this.obj347 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 348: this.obj348 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 359: this.obj359 = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)target; break;
                case 360: this.obj360 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 361: this.obj361 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 363: this.obj363 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 377: this.obj377 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 378: this.obj378 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 379: this.obj379 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 380: this.obj380 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 381: this.obj381 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 382: this.obj382 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 383: this.obj383 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 384: this.obj384 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 385: this.obj385 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 387: this.obj387 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 388: this.obj388 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 389: this.obj389 = (global::Microsoft.UI.Xaml.Controls.MediaPlayerElement)target; break;
                case 390: this.obj390 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 392: this.obj392 = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)target; break;
                case 393: this.obj393 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 394: this.obj394 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 395: this.obj395 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 409: this.obj409 = (global::Microsoft.UI.Xaml.Controls.Image)target; break;
                case 410: this.obj410 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 412: this.obj412 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 413: this.obj413 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 414: this.obj414 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 415: this.obj415 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 416: this.obj416 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 417: this.obj417 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 418: this.obj418 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 419: this.obj419 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 420: this.obj420 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 426: this.obj426 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 427: this.obj427 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 428: this.obj428 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 429: this.obj429 = (global::Microsoft.UI.Xaml.Controls.Grid)target; break;
                case 430: this.obj430 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 431: this.obj431 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 432: this.obj432 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 433: this.obj433 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 439: this.obj439 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 445: this.obj445 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 455: this.obj455 = (global::Microsoft.UI.Xaml.Controls.Image)target; break;
                case 456: this.obj456 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 457: this.obj457 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 458: this.obj458 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 459: this.obj459 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 460: this.obj460 = (global::Microsoft.UI.Xaml.Controls.ListView)target; break;
                case 461: this.obj461 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 462: this.obj462 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 471: this.obj471 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 472: this.obj472 = (global::Microsoft.UI.Xaml.Controls.ProgressBar)target; break;
                case 473: this.obj473 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 474: this.obj474 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 476: this.obj476 = (global::Microsoft.UI.Xaml.Controls.CheckBox)target; this.obj476.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton.IsCheckedProperty, (_, _) => this.UpdateTwoWay_476_IsChecked()); break;
                case 477: this.obj477 = (global::Microsoft.UI.Xaml.Controls.StackPanel)target; break;
                case 478: this.obj478 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 479: this.obj479 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 480: this.obj480 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 481: this.obj481 = (global::Microsoft.UI.Xaml.Controls.ComboBox)target; this.obj481.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (_, _) => this.UpdateTwoWay_481_SelectedIndex()); break;
                case 482: this.obj482 = (global::Microsoft.UI.Xaml.Controls.ComboBox)target; this.obj482.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (_, _) => this.UpdateTwoWay_482_SelectedIndex()); break;
                case 483: this.obj483 = (global::Microsoft.UI.Xaml.Controls.TextBox)target; this.obj483.LostFocus += (_, _) => this.UpdateTwoWay_483_Text(); break;
                case 484: this.obj484 = (global::Microsoft.UI.Xaml.Controls.TextBox)target; this.obj484.LostFocus += (_, _) => this.UpdateTwoWay_484_Text(); break;
                case 485: this.obj485 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 486: this.obj486 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 489: this.obj489 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 490: this.obj490 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 491: this.obj491 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 492: this.obj492 = (global::Microsoft.UI.Xaml.Controls.Border)target; break;
                case 493: this.obj493 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 494: this.obj494 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 495: this.obj495 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 496: this.obj496 = (global::Microsoft.UI.Xaml.Controls.Image)target; break;
                case 497: this.obj497 = (global::Microsoft.UI.Xaml.Controls.ComboBox)target; this.obj497.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (_, _) => this.UpdateTwoWay_497_SelectedIndex()); break;
                case 498: this.obj498 = (global::Microsoft.UI.Xaml.Controls.ItemsControl)target; break;
                case 499: this.obj499 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 504: this.obj504 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 505: this.obj505 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 506: this.obj506 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 510: this.obj510 = (global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)target; break;
                case 511: this.obj511 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 513: this.obj513 = (global::Microsoft.UI.Xaml.Controls.ListView)target; break;
                case 514: this.obj514 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 523: this.obj523 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 524: this.obj524 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 525: this.obj525 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 526: this.obj526 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 527: this.obj527 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 528: this.obj528 = (global::Microsoft.UI.Xaml.Controls.RadioButton)target; break;
                case 529: this.obj529 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 530: this.obj530 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 531: this.obj531 = (global::Microsoft.UI.Xaml.Controls.Button)target; break;
                case 532: this.obj532 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                case 533: this.obj533 = (global::Microsoft.UI.Xaml.Controls.TextBlock)target; break;
                }
            }

            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target) => null;

            public void Initialize()
            {
                if (!this.initialized) this.Update();
            }

            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }

            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }

            public void DisconnectUnloadedObject(int connectionId) =>
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");

            public bool SetDataRoot(global::System.Object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot == null) return false;
                this.dataRoot = (global::AIVideoStudio.App.Pages.ComposerPage)newDataRoot;
                return true;
            }

            public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data) => this.Initialize();

            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement) =>
                this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);

            private global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (this.localResources == null)
                {
                    this.converterLookupRoot.TryGetTarget(out var rootElement);
                    this.localResources = rootElement.Resources;
                    this.converterLookupRoot = null;
                }
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(this.localResources.ContainsKey(key)
                    ? this.localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }

            private void Update_(global::AIVideoStudio.App.Pages.ComposerPage obj, int phase)
            {
                if (obj != null && (phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    this.Update_ViewModel(obj.ViewModel, phase);
                    this.Update_ProductVideo(obj.ProductVideo, phase);
                    this.Update_LiveVideo(obj.LiveVideo, phase);
                    this.Update_ShootingSettings(obj.ShootingSettings, phase);
                }
            }

            private void Update_ViewModel(global::AIVideoStudio.App.ViewModels.ComposerViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ViewModel(obj);
                if (obj != null)
                {
                    this.Update_ViewModel_IsImageMode(obj.IsImageMode, phase);
                    this.Update_ViewModel_IsVideoTask(obj.IsVideoTask, phase);
                    this.Update_ViewModel_IsLongVideoWorkspace(obj.IsLongVideoWorkspace, phase);
                    this.Update_ViewModel_HasSubmissionLayer(obj.HasSubmissionLayer, phase);
                    this.Update_ViewModel_HasSubmissionLayerProgress(obj.HasSubmissionLayerProgress, phase);
                    this.Update_ViewModel_SubmissionLayerTitle(obj.SubmissionLayerTitle, phase);
                    this.Update_ViewModel_SubmissionLayerMessage(obj.SubmissionLayerMessage, phase);
                    this.Update_ViewModel_HasSubmissionProgress(obj.HasSubmissionProgress, phase);
                    this.Update_ViewModel_SubmissionProgressValue(obj.SubmissionProgressValue, phase);
                    this.Update_ViewModel_SubmissionProgressText(obj.SubmissionProgressText, phase);
                    this.Update_ViewModel_SubmitCommand(obj.SubmitCommand, phase);
                    this.Update_ViewModel_ReferenceVideos(obj.ReferenceVideos, phase);
                    this.Update_ViewModel_ImageTiles(obj.ImageTiles, phase);
                    this.Update_ViewModel_ProductImages(obj.ProductImages, phase);
                    this.Update_ViewModel_VideoSources(obj.VideoSources, phase);
                    this.Update_ViewModel_VideoBatchItems(obj.VideoBatchItems, phase);
                    this.Update_ViewModel_CostSceneText(obj.CostSceneText, phase);
                    this.Update_ViewModel_ImageSubmitCommand(obj.ImageSubmitCommand, phase);
                    this.Update_ViewModel_SubmitButtonText(obj.SubmitButtonText, phase);
                    this.Update_ViewModel_Title(obj.Title, phase);
                    this.Update_ViewModel_ImageGenerationCount(obj.ImageGenerationCount, phase);
                    this.Update_ViewModel_ImageResolutionIndex(obj.ImageResolutionIndex, phase);
                    this.Update_ViewModel_PhotoLineSetIndex(obj.PhotoLineSetIndex, phase);
                    this.Update_ViewModel_ImageAspectRatioSummary(obj.ImageAspectRatioSummary, phase);
                    this.Update_ViewModel_ImageAspectRatioIndex(obj.ImageAspectRatioIndex, phase);
                    this.Update_ViewModel_ShowImageAspectPreview(obj.ShowImageAspectPreview, phase);
                    this.Update_ViewModel_ImageAspectPreviewWidth(obj.ImageAspectPreviewWidth, phase);
                    this.Update_ViewModel_ImageAspectPreviewHeight(obj.ImageAspectPreviewHeight, phase);
                    this.Update_ViewModel_ShowPhotoFramingSettings(obj.ShowPhotoFramingSettings, phase);
                    this.Update_ViewModel_PhotoShotMixSummary(obj.PhotoShotMixSummary, phase);
                    this.Update_ViewModel_ImageFramingMixSummary(obj.ImageFramingMixSummary, phase);
                    this.Update_ViewModel_IsPersonPhoto(obj.IsPersonPhoto, phase);
                    this.Update_ViewModel_ImageIdentityModeIndex(obj.ImageIdentityModeIndex, phase);
                    this.Update_ViewModel_CanUsePhotographyIdentity(obj.CanUsePhotographyIdentity, phase);
                    this.Update_ViewModel_CanUseRandomIdentity(obj.CanUseRandomIdentity, phase);
                    this.Update_ViewModel_IsImageIdentityRandom(obj.IsImageIdentityRandom, phase);
                    this.Update_ViewModel_ImageOutfitIdentityChoices(obj.ImageOutfitIdentityChoices, phase);
                    this.Update_ViewModel_ImageOutfitIdentityIndex(obj.ImageOutfitIdentityIndex, phase);
                    this.Update_ViewModel_IsImageIdentityOutfit(obj.IsImageIdentityOutfit, phase);
                    this.Update_ViewModel_IsImageIdentitySpecified(obj.IsImageIdentitySpecified, phase);
                    this.Update_ViewModel_AppearanceImage(obj.AppearanceImage, phase);
                    this.Update_ViewModel_ImageIdentityPreviewPath(obj.ImageIdentityPreviewPath, phase);
                    this.Update_ViewModel_RandomIdentityGenderOptions(obj.RandomIdentityGenderOptions, phase);
                    this.Update_ViewModel_RandomIdentityGenderIndex(obj.RandomIdentityGenderIndex, phase);
                    this.Update_ViewModel_RandomIdentitySummary(obj.RandomIdentitySummary, phase);
                    this.Update_ViewModel_ShowPhotoPoseControls(obj.ShowPhotoPoseControls, phase);
                    this.Update_ViewModel_ShowPhotoFixedActions(obj.ShowPhotoFixedActions, phase);
                    this.Update_ViewModel_ShowPhotoBackgroundInput(obj.ShowPhotoBackgroundInput, phase);
                    this.Update_ViewModel_PhotoBackgroundLabel(obj.PhotoBackgroundLabel, phase);
                    this.Update_ViewModel_HasPhotoBackground(obj.HasPhotoBackground, phase);
                    this.Update_ViewModel_HasPhotoStyleBackgrounds(obj.HasPhotoStyleBackgrounds, phase);
                    this.Update_ViewModel_PhotoBackgroundTiles(obj.PhotoBackgroundTiles, phase);
                    this.Update_ViewModel_PhotoStyleBackgroundLabel(obj.PhotoStyleBackgroundLabel, phase);
                    this.Update_ViewModel_PhotoStyleBackgroundPaths(obj.PhotoStyleBackgroundPaths, phase);
                    this.Update_ViewModel_PhotoBackgroundHelpText(obj.PhotoBackgroundHelpText, phase);
                    this.Update_ViewModel_PhotoFixedActionsSummary(obj.PhotoFixedActionsSummary, phase);
                    this.Update_ViewModel_ImageFramingPlanSummary(obj.ImageFramingPlanSummary, phase);
                    this.Update_ViewModel_ShowLibraryActionPreference(obj.ShowLibraryActionPreference, phase);
                    this.Update_ViewModel_PhotoFixedActionsHint(obj.PhotoFixedActionsHint, phase);
                    this.Update_ViewModel_PreferLibraryActions(obj.PreferLibraryActions, phase);
                    this.Update_ViewModel_PhotoFixedActionAllocationText(obj.PhotoFixedActionAllocationText, phase);
                    this.Update_ViewModel_LibraryActionCapacityForUi(obj.LibraryActionCapacityForUi, phase);
                    this.Update_ViewModel_LibraryActionMatchCount(obj.LibraryActionMatchCount, phase);
                    this.Update_ViewModel_ActionCategoryChoices(obj.ActionCategoryChoices, phase);
                    this.Update_ViewModel_ActionCategoryIndex(obj.ActionCategoryIndex, phase);
                    this.Update_ViewModel_PhotoActionLibrarySummary(obj.PhotoActionLibrarySummary, phase);
                    this.Update_ViewModel_HasImageFixedAction3(obj.HasImageFixedAction3, phase);
                    this.Update_ViewModel_ImageFixedActionName3(obj.ImageFixedActionName3, phase);
                    this.Update_ViewModel_ImageFixedActionPreview3(obj.ImageFixedActionPreview3, phase);
                    this.Update_ViewModel_HasImageFixedAction2(obj.HasImageFixedAction2, phase);
                    this.Update_ViewModel_ImageFixedActionName2(obj.ImageFixedActionName2, phase);
                    this.Update_ViewModel_ImageFixedActionPreview2(obj.ImageFixedActionPreview2, phase);
                    this.Update_ViewModel_HasImageFixedAction1(obj.HasImageFixedAction1, phase);
                    this.Update_ViewModel_ImageFixedActionName1(obj.ImageFixedActionName1, phase);
                    this.Update_ViewModel_ImageFixedActionPreview1(obj.ImageFixedActionPreview1, phase);
                    this.Update_ViewModel_HasAnyBuyerShowPhotoBatch(obj.HasAnyBuyerShowPhotoBatch, phase);
                    this.Update_ViewModel_HasBuyerShowPhotoBatchItems(obj.HasBuyerShowPhotoBatchItems, phase);
                    this.Update_ViewModel_HasReferenceBatch(obj.HasReferenceBatch, phase);
                    this.Update_ViewModel_ReferenceBatchVariationsText(obj.ReferenceBatchVariationsText, phase);
                    this.Update_ViewModel_ReferenceBatchSelectionSummary(obj.ReferenceBatchSelectionSummary, phase);
                    this.Update_ViewModel_ReferenceBatchSummary(obj.ReferenceBatchSummary, phase);
                    this.Update_ViewModel_ReferenceBatchHint(obj.ReferenceBatchHint, phase);
                    this.Update_ViewModel_CostStatusText(obj.CostStatusText, phase);
                    this.Update_ViewModel_ReadinessMessage(obj.ReadinessMessage, phase);
                    this.Update_ViewModel_CostTotalAmount(obj.CostTotalAmount, phase);
                    this.Update_ViewModel_PhotoBatchItems(obj.PhotoBatchItems, phase);
                    this.Update_ViewModel_PhotoBatchSummary(obj.PhotoBatchSummary, phase);
                    this.Update_ViewModel_CanRestartPhotoBatch(obj.CanRestartPhotoBatch, phase);
                    this.Update_ViewModel_ReferenceBatchItems(obj.ReferenceBatchItems, phase);
                    this.Update_ViewModel_StyleReferenceImages(obj.StyleReferenceImages, phase);
                    this.Update_ViewModel_HasStyleReferenceImages(obj.HasStyleReferenceImages, phase);
                    this.Update_ViewModel_HasPhotoStyleReference(obj.HasPhotoStyleReference, phase);
                    this.Update_ViewModel_PhotoStyleLabel(obj.PhotoStyleLabel, phase);
                    this.Update_ViewModel_BuyerShowFixedActionPaths(obj.BuyerShowFixedActionPaths, phase);
                    this.Update_ViewModel_BuyerShowStyling(obj.BuyerShowStyling, phase);
                    this.Update_ViewModel_ImageAccessorySourceIndex(obj.ImageAccessorySourceIndex, phase);
                    this.Update_ViewModel_ImageReplicatePose(obj.ImageReplicatePose, phase);
                    this.Update_ViewModel_HasPhotoBatch(obj.HasPhotoBatch, phase);
                    this.Update_ViewModel_Image(obj.Image, phase);
                    this.Update_ViewModel_IsPreparingPhotoBatch(obj.IsPreparingPhotoBatch, phase);
                    this.Update_ViewModel_ExtraImages(obj.ExtraImages, phase);
                    this.Update_ViewModel_AllExtraImagesReady(obj.AllExtraImagesReady, phase);
                    this.Update_ViewModel_PhotoBatchPreparationText(obj.PhotoBatchPreparationText, phase);
                    this.Update_ViewModel_PhotoTextCompanions(obj.PhotoTextCompanions, phase);
                    this.Update_ViewModel_ImageCountText(obj.ImageCountText, phase);
                    this.Update_ViewModel_IsProductPhoto(obj.IsProductPhoto, phase);
                    this.Update_ViewModel_VideoSourcesHint(obj.VideoSourcesHint, phase);
                    this.Update_ViewModel_IsSingleOutfitPresentationTab(obj.IsSingleOutfitPresentationTab, phase);
                    this.Update_ViewModel_IsCompilationPresentationTab(obj.IsCompilationPresentationTab, phase);
                    this.Update_ViewModel_IsGroupPresentationTab(obj.IsGroupPresentationTab, phase);
                    this.Update_ViewModel_IsProductPresentationTab(obj.IsProductPresentationTab, phase);
                    this.Update_ViewModel_IsLivePresentationTab(obj.IsLivePresentationTab, phase);
                    this.Update_ViewModel_VideoPageSubtitle(obj.VideoPageSubtitle, phase);
                    this.Update_ViewModel_PhotoWorkspaceHelp(obj.PhotoWorkspaceHelp, phase);
                    this.Update_ViewModel_PhotoFinishStatus(obj.PhotoFinishStatus, phase);
                    this.Update_ViewModel_IsProductVideo(obj.IsProductVideo, phase);
                    this.Update_ViewModel_IsLiveVideo(obj.IsLiveVideo, phase);
                    this.Update_ViewModel_HasOriginalBadge(obj.HasOriginalBadge, phase);
                    this.Update_ViewModel_OriginalBadgeText(obj.OriginalBadgeText, phase);
                    this.Update_ViewModel_IsSubmitting(obj.IsSubmitting, phase);
                    this.Update_ViewModel_IsSelfDirectedVideo(obj.IsSelfDirectedVideo, phase);
                    this.Update_ViewModel_SelectedAspectRatio(obj.SelectedAspectRatio, phase);
                    this.Update_ViewModel_IsReferenceReshoot(obj.IsReferenceReshoot, phase);
                    this.Update_ViewModel_SelfDirectedDurationIndex(obj.SelfDirectedDurationIndex, phase);
                    this.Update_ViewModel_IsPreparingReferenceVideos(obj.IsPreparingReferenceVideos, phase);
                    this.Update_ViewModel_SelectedOwnVoiceLabel(obj.SelectedOwnVoiceLabel, phase);
                    this.Update_ViewModel_IsVideoGroup(obj.IsVideoGroup, phase);
                    this.Update_ViewModel_IsVideoCollection(obj.IsVideoCollection, phase);
                    this.Update_ViewModel_VideoIdentityPreviewPath(obj.VideoIdentityPreviewPath, phase);
                    this.Update_ViewModel_HasAppearanceImage(obj.HasAppearanceImage, phase);
                    this.Update_ViewModel_VideoIdentityIsSingle(obj.VideoIdentityIsSingle, phase);
                    this.Update_ViewModel_PreserveReferenceOutfit(obj.PreserveReferenceOutfit, phase);
                    this.Update_ViewModel_VideoIdentityIndex(obj.VideoIdentityIndex, phase);
                    this.Update_ViewModel_Video(obj.Video, phase);
                    this.Update_ViewModel_VideoThumbnailPath(obj.VideoThumbnailPath, phase);
                    this.Update_ViewModel_ShowVideoAccessoryRemoval(obj.ShowVideoAccessoryRemoval, phase);
                    this.Update_ViewModel_IsReferenceEditVideo(obj.IsReferenceEditVideo, phase);
                    this.Update_ViewModel_IsVideoSingle(obj.IsVideoSingle, phase);
                    this.Update_ViewModel_HasSceneEdit(obj.HasSceneEdit, phase);
                    this.Update_ViewModel_SceneEditPreview(obj.SceneEditPreview, phase);
                    this.Update_ViewModel_IsVideoBatch(obj.IsVideoBatch, phase);
                    this.Update_ViewModel_VideoSourcePreviewPath(obj.VideoSourcePreviewPath, phase);
                    this.Update_ViewModel_SubmissionStage(obj.SubmissionStage, phase);
                    this.Update_ViewModel_SubmitError(obj.SubmitError, phase);
                    this.Update_ViewModel_HasSubmitError(obj.HasSubmitError, phase);
                    this.Update_ViewModel_SubmitNotice(obj.SubmitNotice, phase);
                }
            }

            private void Update_ProductVideo(global::AIVideoStudio.App.ViewModels.ProductVideoViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_ProductVideo(obj);
                if (obj != null)
                {
                    this.Update_ProductVideo_Scripts(obj.Scripts, phase);
                    this.Update_ProductVideo_StoryboardSlots(obj.StoryboardSlots, phase);
                    this.Update_ProductVideo_VideoModeNames(obj.VideoModeNames, phase);
                    this.Update_ProductVideo_VideoModeIndex(obj.VideoModeIndex, phase);
                    this.Update_ProductVideo_VideoModeDescription(obj.VideoModeDescription, phase);
                    this.Update_ProductVideo_Theme(obj.Theme, phase);
                    this.Update_ProductVideo_Scene(obj.Scene, phase);
                    this.Update_ProductVideo_MaterialPaths(obj.MaterialPaths, phase);
                    this.Update_ProductVideo_MaterialSummary(obj.MaterialSummary, phase);
                    this.Update_ProductVideo_HasBackground(obj.HasBackground, phase);
                    this.Update_ProductVideo_BackgroundSummary(obj.BackgroundSummary, phase);
                    this.Update_ProductVideo_BackgroundPath(obj.BackgroundPath, phase);
                    this.Update_ProductVideo_FirstFrameFaceNames(obj.FirstFrameFaceNames, phase);
                    this.Update_ProductVideo_FirstFrameFaceIndex(obj.FirstFrameFaceIndex, phase);
                    this.Update_ProductVideo_CanChooseFirstFrameFace(obj.CanChooseFirstFrameFace, phase);
                    this.Update_ProductVideo_ProductImages(obj.ProductImages, phase);
                    this.Update_ProductVideo_CanAddProductImage(obj.CanAddProductImage, phase);
                    this.Update_ProductVideo_ProductImageCountText(obj.ProductImageCountText, phase);
                    this.Update_ProductVideo_RailSessions(obj.RailSessions, phase);
                    this.Update_ProductVideo_SelectedSession(obj.SelectedSession, phase);
                    this.Update_ProductVideo_RailMoreText(obj.RailMoreText, phase);
                    this.Update_ProductVideo_HasMoreRailSessions(obj.HasMoreRailSessions, phase);
                    this.Update_ProductVideo_IsBusy(obj.IsBusy, phase);
                    this.Update_ProductVideo_ProblemText(obj.ProblemText, phase);
                    this.Update_ProductVideo_HasProblem(obj.HasProblem, phase);
                    this.Update_ProductVideo_DurationIndex(obj.DurationIndex, phase);
                    this.Update_ProductVideo_InputsLocked(obj.InputsLocked, phase);
                    this.Update_ProductVideo_VideoResolution(obj.VideoResolution, phase);
                    this.Update_ProductVideo_IdentityUrl(obj.IdentityUrl, phase);
                    this.Update_ProductVideo_IdentityPhotoPath(obj.IdentityPhotoPath, phase);
                    this.Update_ProductVideo_IdentityModeIndex(obj.IdentityModeIndex, phase);
                    this.Update_ProductVideo_ReplicateReference(obj.ReplicateReference, phase);
                    this.Update_ProductVideo_IsStoryboardRunning(obj.IsStoryboardRunning, phase);
                    this.Update_ProductVideo_HasSelectedScript(obj.HasSelectedScript, phase);
                    this.Update_ProductVideo_PlannedCaptions(obj.PlannedCaptions, phase);
                    this.Update_ProductVideo_SelectedScript(obj.SelectedScript, phase);
                    this.Update_ProductVideo_ShotLines(obj.ShotLines, phase);
                    this.Update_ProductVideo_CurrentLocalVideoPath(obj.CurrentLocalVideoPath, phase);
                    this.Update_ProductVideo_VideoError(obj.VideoError, phase);
                    this.Update_ProductVideo_ReferenceVideoPath(obj.ReferenceVideoPath, phase);
                    this.Update_ProductVideo_UseFirstFrame(obj.UseFirstFrame, phase);
                }
            }

            private partial class ComposerPage_obj1_BindingsTracking
            {
                public void UpdateChildListeners_ViewModel(AIVideoStudio.App.ViewModels.ComposerViewModel obj)
                {
                    if (obj == cache_ViewModel) return;
                    if (cache_ViewModel != null) ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel).PropertyChanged -= PropertyChanged_ViewModel;
                    cache_ViewModel = obj;
                    if (obj != null) ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel;
                }

                private void PropertyChanged_ViewModel(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (TryGetBindingObject() is not { } bindings || sender is not global::AIVideoStudio.App.ViewModels.ComposerViewModel obj) return;
                    var all = string.IsNullOrEmpty(e.PropertyName);
                    if (all || e.PropertyName == "IsImageMode") bindings.Update_ViewModel_IsImageMode(obj.IsImageMode, DATA_CHANGED);
                    if (all || e.PropertyName == "IsVideoTask") bindings.Update_ViewModel_IsVideoTask(obj.IsVideoTask, DATA_CHANGED);
                    if (all || e.PropertyName == "IsLongVideoWorkspace") bindings.Update_ViewModel_IsLongVideoWorkspace(obj.IsLongVideoWorkspace, DATA_CHANGED);
                    if (all || e.PropertyName == "HasSubmissionLayer") bindings.Update_ViewModel_HasSubmissionLayer(obj.HasSubmissionLayer, DATA_CHANGED);
                    if (all || e.PropertyName == "HasSubmissionLayerProgress") bindings.Update_ViewModel_HasSubmissionLayerProgress(obj.HasSubmissionLayerProgress, DATA_CHANGED);
                    if (all || e.PropertyName == "SubmissionLayerTitle") bindings.Update_ViewModel_SubmissionLayerTitle(obj.SubmissionLayerTitle, DATA_CHANGED);
                    if (all || e.PropertyName == "SubmissionLayerMessage") bindings.Update_ViewModel_SubmissionLayerMessage(obj.SubmissionLayerMessage, DATA_CHANGED);
                    if (all || e.PropertyName == "HasSubmissionProgress") bindings.Update_ViewModel_HasSubmissionProgress(obj.HasSubmissionProgress, DATA_CHANGED);
                    if (all || e.PropertyName == "SubmissionProgressValue") bindings.Update_ViewModel_SubmissionProgressValue(obj.SubmissionProgressValue, DATA_CHANGED);
                    if (all || e.PropertyName == "SubmissionProgressText") bindings.Update_ViewModel_SubmissionProgressText(obj.SubmissionProgressText, DATA_CHANGED);
                    if (all || e.PropertyName == "VideoSources") bindings.Update_ViewModel_VideoSources(obj.VideoSources, DATA_CHANGED);
                    if (all || e.PropertyName == "CostSceneText") bindings.Update_ViewModel_CostSceneText(obj.CostSceneText, DATA_CHANGED);
                    if (all || e.PropertyName == "SubmitButtonText") bindings.Update_ViewModel_SubmitButtonText(obj.SubmitButtonText, DATA_CHANGED);
                    if (all || e.PropertyName == "Title") bindings.Update_ViewModel_Title(obj.Title, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageGenerationCount") bindings.Update_ViewModel_ImageGenerationCount(obj.ImageGenerationCount, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageResolutionIndex") bindings.Update_ViewModel_ImageResolutionIndex(obj.ImageResolutionIndex, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoLineSetIndex") bindings.Update_ViewModel_PhotoLineSetIndex(obj.PhotoLineSetIndex, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageAspectRatioSummary") bindings.Update_ViewModel_ImageAspectRatioSummary(obj.ImageAspectRatioSummary, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageAspectRatioIndex") bindings.Update_ViewModel_ImageAspectRatioIndex(obj.ImageAspectRatioIndex, DATA_CHANGED);
                    if (all || e.PropertyName == "ShowImageAspectPreview") bindings.Update_ViewModel_ShowImageAspectPreview(obj.ShowImageAspectPreview, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageAspectPreviewWidth") bindings.Update_ViewModel_ImageAspectPreviewWidth(obj.ImageAspectPreviewWidth, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageAspectPreviewHeight") bindings.Update_ViewModel_ImageAspectPreviewHeight(obj.ImageAspectPreviewHeight, DATA_CHANGED);
                    if (all || e.PropertyName == "ShowPhotoFramingSettings") bindings.Update_ViewModel_ShowPhotoFramingSettings(obj.ShowPhotoFramingSettings, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoShotMixSummary") bindings.Update_ViewModel_PhotoShotMixSummary(obj.PhotoShotMixSummary, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageFramingMixSummary") bindings.Update_ViewModel_ImageFramingMixSummary(obj.ImageFramingMixSummary, DATA_CHANGED);
                    if (all || e.PropertyName == "IsPersonPhoto") bindings.Update_ViewModel_IsPersonPhoto(obj.IsPersonPhoto, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageIdentityModeIndex") bindings.Update_ViewModel_ImageIdentityModeIndex(obj.ImageIdentityModeIndex, DATA_CHANGED);
                    if (all || e.PropertyName == "CanUsePhotographyIdentity") bindings.Update_ViewModel_CanUsePhotographyIdentity(obj.CanUsePhotographyIdentity, DATA_CHANGED);
                    if (all || e.PropertyName == "CanUseRandomIdentity") bindings.Update_ViewModel_CanUseRandomIdentity(obj.CanUseRandomIdentity, DATA_CHANGED);
                    if (all || e.PropertyName == "IsImageIdentityRandom") bindings.Update_ViewModel_IsImageIdentityRandom(obj.IsImageIdentityRandom, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageOutfitIdentityChoices") bindings.Update_ViewModel_ImageOutfitIdentityChoices(obj.ImageOutfitIdentityChoices, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageOutfitIdentityIndex") bindings.Update_ViewModel_ImageOutfitIdentityIndex(obj.ImageOutfitIdentityIndex, DATA_CHANGED);
                    if (all || e.PropertyName == "IsImageIdentityOutfit") bindings.Update_ViewModel_IsImageIdentityOutfit(obj.IsImageIdentityOutfit, DATA_CHANGED);
                    if (all || e.PropertyName == "IsImageIdentitySpecified") bindings.Update_ViewModel_IsImageIdentitySpecified(obj.IsImageIdentitySpecified, DATA_CHANGED);
                    if (all || e.PropertyName == "AppearanceImage") bindings.Update_ViewModel_AppearanceImage(obj.AppearanceImage, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageIdentityPreviewPath") bindings.Update_ViewModel_ImageIdentityPreviewPath(obj.ImageIdentityPreviewPath, DATA_CHANGED);
                    if (all || e.PropertyName == "RandomIdentityGenderOptions") bindings.Update_ViewModel_RandomIdentityGenderOptions(obj.RandomIdentityGenderOptions, DATA_CHANGED);
                    if (all || e.PropertyName == "RandomIdentityGenderIndex") bindings.Update_ViewModel_RandomIdentityGenderIndex(obj.RandomIdentityGenderIndex, DATA_CHANGED);
                    if (all || e.PropertyName == "RandomIdentitySummary") bindings.Update_ViewModel_RandomIdentitySummary(obj.RandomIdentitySummary, DATA_CHANGED);
                    if (all || e.PropertyName == "ShowPhotoPoseControls") bindings.Update_ViewModel_ShowPhotoPoseControls(obj.ShowPhotoPoseControls, DATA_CHANGED);
                    if (all || e.PropertyName == "ShowPhotoFixedActions") bindings.Update_ViewModel_ShowPhotoFixedActions(obj.ShowPhotoFixedActions, DATA_CHANGED);
                    if (all || e.PropertyName == "ShowPhotoBackgroundInput") bindings.Update_ViewModel_ShowPhotoBackgroundInput(obj.ShowPhotoBackgroundInput, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoBackgroundLabel") bindings.Update_ViewModel_PhotoBackgroundLabel(obj.PhotoBackgroundLabel, DATA_CHANGED);
                    if (all || e.PropertyName == "HasPhotoBackground") bindings.Update_ViewModel_HasPhotoBackground(obj.HasPhotoBackground, DATA_CHANGED);
                    if (all || e.PropertyName == "HasPhotoStyleBackgrounds") bindings.Update_ViewModel_HasPhotoStyleBackgrounds(obj.HasPhotoStyleBackgrounds, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoBackgroundTiles") bindings.Update_ViewModel_PhotoBackgroundTiles(obj.PhotoBackgroundTiles, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoStyleBackgroundLabel") bindings.Update_ViewModel_PhotoStyleBackgroundLabel(obj.PhotoStyleBackgroundLabel, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoStyleBackgroundPaths") bindings.Update_ViewModel_PhotoStyleBackgroundPaths(obj.PhotoStyleBackgroundPaths, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoBackgroundHelpText") bindings.Update_ViewModel_PhotoBackgroundHelpText(obj.PhotoBackgroundHelpText, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoFixedActionsSummary") bindings.Update_ViewModel_PhotoFixedActionsSummary(obj.PhotoFixedActionsSummary, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageFramingPlanSummary") bindings.Update_ViewModel_ImageFramingPlanSummary(obj.ImageFramingPlanSummary, DATA_CHANGED);
                    if (all || e.PropertyName == "ShowLibraryActionPreference") bindings.Update_ViewModel_ShowLibraryActionPreference(obj.ShowLibraryActionPreference, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoFixedActionsHint") bindings.Update_ViewModel_PhotoFixedActionsHint(obj.PhotoFixedActionsHint, DATA_CHANGED);
                    if (all || e.PropertyName == "PreferLibraryActions") bindings.Update_ViewModel_PreferLibraryActions(obj.PreferLibraryActions, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoFixedActionAllocationText") bindings.Update_ViewModel_PhotoFixedActionAllocationText(obj.PhotoFixedActionAllocationText, DATA_CHANGED);
                    if (all || e.PropertyName == "LibraryActionCapacityForUi") bindings.Update_ViewModel_LibraryActionCapacityForUi(obj.LibraryActionCapacityForUi, DATA_CHANGED);
                    if (all || e.PropertyName == "LibraryActionMatchCount") bindings.Update_ViewModel_LibraryActionMatchCount(obj.LibraryActionMatchCount, DATA_CHANGED);
                    if (all || e.PropertyName == "ActionCategoryChoices") bindings.Update_ViewModel_ActionCategoryChoices(obj.ActionCategoryChoices, DATA_CHANGED);
                    if (all || e.PropertyName == "ActionCategoryIndex") bindings.Update_ViewModel_ActionCategoryIndex(obj.ActionCategoryIndex, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoActionLibrarySummary") bindings.Update_ViewModel_PhotoActionLibrarySummary(obj.PhotoActionLibrarySummary, DATA_CHANGED);
                    if (all || e.PropertyName == "HasImageFixedAction3") bindings.Update_ViewModel_HasImageFixedAction3(obj.HasImageFixedAction3, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageFixedActionName3") bindings.Update_ViewModel_ImageFixedActionName3(obj.ImageFixedActionName3, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageFixedActionPreview3") bindings.Update_ViewModel_ImageFixedActionPreview3(obj.ImageFixedActionPreview3, DATA_CHANGED);
                    if (all || e.PropertyName == "HasImageFixedAction2") bindings.Update_ViewModel_HasImageFixedAction2(obj.HasImageFixedAction2, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageFixedActionName2") bindings.Update_ViewModel_ImageFixedActionName2(obj.ImageFixedActionName2, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageFixedActionPreview2") bindings.Update_ViewModel_ImageFixedActionPreview2(obj.ImageFixedActionPreview2, DATA_CHANGED);
                    if (all || e.PropertyName == "HasImageFixedAction1") bindings.Update_ViewModel_HasImageFixedAction1(obj.HasImageFixedAction1, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageFixedActionName1") bindings.Update_ViewModel_ImageFixedActionName1(obj.ImageFixedActionName1, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageFixedActionPreview1") bindings.Update_ViewModel_ImageFixedActionPreview1(obj.ImageFixedActionPreview1, DATA_CHANGED);
                    if (all || e.PropertyName == "HasAnyBuyerShowPhotoBatch") bindings.Update_ViewModel_HasAnyBuyerShowPhotoBatch(obj.HasAnyBuyerShowPhotoBatch, DATA_CHANGED);
                    if (all || e.PropertyName == "HasBuyerShowPhotoBatchItems") bindings.Update_ViewModel_HasBuyerShowPhotoBatchItems(obj.HasBuyerShowPhotoBatchItems, DATA_CHANGED);
                    if (all || e.PropertyName == "HasReferenceBatch") bindings.Update_ViewModel_HasReferenceBatch(obj.HasReferenceBatch, DATA_CHANGED);
                    if (all || e.PropertyName == "ReferenceBatchVariationsText") bindings.Update_ViewModel_ReferenceBatchVariationsText(obj.ReferenceBatchVariationsText, DATA_CHANGED);
                    if (all || e.PropertyName == "ReferenceBatchSelectionSummary") bindings.Update_ViewModel_ReferenceBatchSelectionSummary(obj.ReferenceBatchSelectionSummary, DATA_CHANGED);
                    if (all || e.PropertyName == "ReferenceBatchSummary") bindings.Update_ViewModel_ReferenceBatchSummary(obj.ReferenceBatchSummary, DATA_CHANGED);
                    if (all || e.PropertyName == "ReferenceBatchHint") bindings.Update_ViewModel_ReferenceBatchHint(obj.ReferenceBatchHint, DATA_CHANGED);
                    if (all || e.PropertyName == "CostStatusText") bindings.Update_ViewModel_CostStatusText(obj.CostStatusText, DATA_CHANGED);
                    if (all || e.PropertyName == "ReadinessMessage") bindings.Update_ViewModel_ReadinessMessage(obj.ReadinessMessage, DATA_CHANGED);
                    if (all || e.PropertyName == "CostTotalAmount") bindings.Update_ViewModel_CostTotalAmount(obj.CostTotalAmount, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoBatchItems") bindings.Update_ViewModel_PhotoBatchItems(obj.PhotoBatchItems, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoBatchSummary") bindings.Update_ViewModel_PhotoBatchSummary(obj.PhotoBatchSummary, DATA_CHANGED);
                    if (all || e.PropertyName == "CanRestartPhotoBatch") bindings.Update_ViewModel_CanRestartPhotoBatch(obj.CanRestartPhotoBatch, DATA_CHANGED);
                    if (all || e.PropertyName == "ReferenceBatchItems") bindings.Update_ViewModel_ReferenceBatchItems(obj.ReferenceBatchItems, DATA_CHANGED);
                    if (all || e.PropertyName == "StyleReferenceImages") bindings.Update_ViewModel_StyleReferenceImages(obj.StyleReferenceImages, DATA_CHANGED);
                    if (all || e.PropertyName == "HasStyleReferenceImages") bindings.Update_ViewModel_HasStyleReferenceImages(obj.HasStyleReferenceImages, DATA_CHANGED);
                    if (all || e.PropertyName == "HasPhotoStyleReference") bindings.Update_ViewModel_HasPhotoStyleReference(obj.HasPhotoStyleReference, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoStyleLabel") bindings.Update_ViewModel_PhotoStyleLabel(obj.PhotoStyleLabel, DATA_CHANGED);
                    if (all || e.PropertyName == "BuyerShowFixedActionPaths") bindings.Update_ViewModel_BuyerShowFixedActionPaths(obj.BuyerShowFixedActionPaths, DATA_CHANGED);
                    if (all || e.PropertyName == "BuyerShowStyling") bindings.Update_ViewModel_BuyerShowStyling(obj.BuyerShowStyling, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageAccessorySourceIndex") bindings.Update_ViewModel_ImageAccessorySourceIndex(obj.ImageAccessorySourceIndex, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageReplicatePose") bindings.Update_ViewModel_ImageReplicatePose(obj.ImageReplicatePose, DATA_CHANGED);
                    if (all || e.PropertyName == "HasPhotoBatch") bindings.Update_ViewModel_HasPhotoBatch(obj.HasPhotoBatch, DATA_CHANGED);
                    if (all || e.PropertyName == "Image") bindings.Update_ViewModel_Image(obj.Image, DATA_CHANGED);
                    if (all || e.PropertyName == "IsPreparingPhotoBatch") bindings.Update_ViewModel_IsPreparingPhotoBatch(obj.IsPreparingPhotoBatch, DATA_CHANGED);
                    if (all || e.PropertyName == "ExtraImages") bindings.Update_ViewModel_ExtraImages(obj.ExtraImages, DATA_CHANGED);
                    if (all || e.PropertyName == "AllExtraImagesReady") bindings.Update_ViewModel_AllExtraImagesReady(obj.AllExtraImagesReady, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoBatchPreparationText") bindings.Update_ViewModel_PhotoBatchPreparationText(obj.PhotoBatchPreparationText, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoTextCompanions") bindings.Update_ViewModel_PhotoTextCompanions(obj.PhotoTextCompanions, DATA_CHANGED);
                    if (all || e.PropertyName == "ImageCountText") bindings.Update_ViewModel_ImageCountText(obj.ImageCountText, DATA_CHANGED);
                    if (all || e.PropertyName == "IsProductPhoto") bindings.Update_ViewModel_IsProductPhoto(obj.IsProductPhoto, DATA_CHANGED);
                    if (all || e.PropertyName == "VideoSourcesHint") bindings.Update_ViewModel_VideoSourcesHint(obj.VideoSourcesHint, DATA_CHANGED);
                    if (all || e.PropertyName == "IsSingleOutfitPresentationTab") bindings.Update_ViewModel_IsSingleOutfitPresentationTab(obj.IsSingleOutfitPresentationTab, DATA_CHANGED);
                    if (all || e.PropertyName == "IsCompilationPresentationTab") bindings.Update_ViewModel_IsCompilationPresentationTab(obj.IsCompilationPresentationTab, DATA_CHANGED);
                    if (all || e.PropertyName == "IsGroupPresentationTab") bindings.Update_ViewModel_IsGroupPresentationTab(obj.IsGroupPresentationTab, DATA_CHANGED);
                    if (all || e.PropertyName == "IsProductPresentationTab") bindings.Update_ViewModel_IsProductPresentationTab(obj.IsProductPresentationTab, DATA_CHANGED);
                    if (all || e.PropertyName == "IsLivePresentationTab") bindings.Update_ViewModel_IsLivePresentationTab(obj.IsLivePresentationTab, DATA_CHANGED);
                    if (all || e.PropertyName == "VideoPageSubtitle") bindings.Update_ViewModel_VideoPageSubtitle(obj.VideoPageSubtitle, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoWorkspaceHelp") bindings.Update_ViewModel_PhotoWorkspaceHelp(obj.PhotoWorkspaceHelp, DATA_CHANGED);
                    if (all || e.PropertyName == "PhotoFinishStatus") bindings.Update_ViewModel_PhotoFinishStatus(obj.PhotoFinishStatus, DATA_CHANGED);
                    if (all || e.PropertyName == "IsProductVideo") bindings.Update_ViewModel_IsProductVideo(obj.IsProductVideo, DATA_CHANGED);
                    if (all || e.PropertyName == "IsLiveVideo") bindings.Update_ViewModel_IsLiveVideo(obj.IsLiveVideo, DATA_CHANGED);
                    if (all || e.PropertyName == "HasOriginalBadge") bindings.Update_ViewModel_HasOriginalBadge(obj.HasOriginalBadge, DATA_CHANGED);
                    if (all || e.PropertyName == "OriginalBadgeText") bindings.Update_ViewModel_OriginalBadgeText(obj.OriginalBadgeText, DATA_CHANGED);
                    if (all || e.PropertyName == "IsSubmitting") bindings.Update_ViewModel_IsSubmitting(obj.IsSubmitting, DATA_CHANGED);
                    if (all || e.PropertyName == "IsSelfDirectedVideo") bindings.Update_ViewModel_IsSelfDirectedVideo(obj.IsSelfDirectedVideo, DATA_CHANGED);
                    if (all || e.PropertyName == "SelectedAspectRatio") bindings.Update_ViewModel_SelectedAspectRatio(obj.SelectedAspectRatio, DATA_CHANGED);
                    if (all || e.PropertyName == "IsReferenceReshoot") bindings.Update_ViewModel_IsReferenceReshoot(obj.IsReferenceReshoot, DATA_CHANGED);
                    if (all || e.PropertyName == "SelfDirectedDurationIndex") bindings.Update_ViewModel_SelfDirectedDurationIndex(obj.SelfDirectedDurationIndex, DATA_CHANGED);
                    if (all || e.PropertyName == "IsPreparingReferenceVideos") bindings.Update_ViewModel_IsPreparingReferenceVideos(obj.IsPreparingReferenceVideos, DATA_CHANGED);
                    if (all || e.PropertyName == "SelectedOwnVoiceLabel") bindings.Update_ViewModel_SelectedOwnVoiceLabel(obj.SelectedOwnVoiceLabel, DATA_CHANGED);
                    if (all || e.PropertyName == "IsVideoGroup") bindings.Update_ViewModel_IsVideoGroup(obj.IsVideoGroup, DATA_CHANGED);
                    if (all || e.PropertyName == "IsVideoCollection") bindings.Update_ViewModel_IsVideoCollection(obj.IsVideoCollection, DATA_CHANGED);
                    if (all || e.PropertyName == "VideoIdentityPreviewPath") bindings.Update_ViewModel_VideoIdentityPreviewPath(obj.VideoIdentityPreviewPath, DATA_CHANGED);
                    if (all || e.PropertyName == "HasAppearanceImage") bindings.Update_ViewModel_HasAppearanceImage(obj.HasAppearanceImage, DATA_CHANGED);
                    if (all || e.PropertyName == "VideoIdentityIsSingle") bindings.Update_ViewModel_VideoIdentityIsSingle(obj.VideoIdentityIsSingle, DATA_CHANGED);
                    if (all || e.PropertyName == "PreserveReferenceOutfit") bindings.Update_ViewModel_PreserveReferenceOutfit(obj.PreserveReferenceOutfit, DATA_CHANGED);
                    if (all || e.PropertyName == "VideoIdentityIndex") bindings.Update_ViewModel_VideoIdentityIndex(obj.VideoIdentityIndex, DATA_CHANGED);
                    if (all || e.PropertyName == "Video") bindings.Update_ViewModel_Video(obj.Video, DATA_CHANGED);
                    if (all || e.PropertyName == "VideoThumbnailPath") bindings.Update_ViewModel_VideoThumbnailPath(obj.VideoThumbnailPath, DATA_CHANGED);
                    if (all || e.PropertyName == "ShowVideoAccessoryRemoval") bindings.Update_ViewModel_ShowVideoAccessoryRemoval(obj.ShowVideoAccessoryRemoval, DATA_CHANGED);
                    if (all || e.PropertyName == "IsReferenceEditVideo") bindings.Update_ViewModel_IsReferenceEditVideo(obj.IsReferenceEditVideo, DATA_CHANGED);
                    if (all || e.PropertyName == "IsVideoSingle") bindings.Update_ViewModel_IsVideoSingle(obj.IsVideoSingle, DATA_CHANGED);
                    if (all || e.PropertyName == "HasSceneEdit") bindings.Update_ViewModel_HasSceneEdit(obj.HasSceneEdit, DATA_CHANGED);
                    if (all || e.PropertyName == "SceneEditPreview") bindings.Update_ViewModel_SceneEditPreview(obj.SceneEditPreview, DATA_CHANGED);
                    if (all || e.PropertyName == "IsVideoBatch") bindings.Update_ViewModel_IsVideoBatch(obj.IsVideoBatch, DATA_CHANGED);
                    if (all || e.PropertyName == "VideoSourcePreviewPath") bindings.Update_ViewModel_VideoSourcePreviewPath(obj.VideoSourcePreviewPath, DATA_CHANGED);
                    if (all || e.PropertyName == "SubmissionStage") bindings.Update_ViewModel_SubmissionStage(obj.SubmissionStage, DATA_CHANGED);
                    if (all || e.PropertyName == "SubmitError") bindings.Update_ViewModel_SubmitError(obj.SubmitError, DATA_CHANGED);
                    if (all || e.PropertyName == "HasSubmitError") bindings.Update_ViewModel_HasSubmitError(obj.HasSubmitError, DATA_CHANGED);
                    if (all || e.PropertyName == "SubmitNotice") bindings.Update_ViewModel_SubmitNotice(obj.SubmitNotice, DATA_CHANGED);
                }

                public void UpdateChildListeners_ViewModel_AppearanceImage(AIVideoStudio.App.ViewModels.MediaAssetViewModel obj)
                {
                    if (obj == cache_ViewModel_AppearanceImage) return;
                    if (cache_ViewModel_AppearanceImage != null) ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel_AppearanceImage).PropertyChanged -= PropertyChanged_ViewModel_AppearanceImage;
                    cache_ViewModel_AppearanceImage = obj;
                    if (obj != null) ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel_AppearanceImage;
                }

                private void PropertyChanged_ViewModel_AppearanceImage(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (TryGetBindingObject() is not { } bindings || sender is not global::AIVideoStudio.App.ViewModels.MediaAssetViewModel obj) return;
                    var all = string.IsNullOrEmpty(e.PropertyName);
                    if (all || e.PropertyName == "HasFile") bindings.Update_ViewModel_AppearanceImage_HasFile(obj.HasFile, DATA_CHANGED);
                    if (all || e.PropertyName == "Errors") bindings.Update_ViewModel_AppearanceImage_Errors(obj.Errors, DATA_CHANGED);
                    if (all || e.PropertyName == "HasErrors") bindings.Update_ViewModel_AppearanceImage_HasErrors(obj.HasErrors, DATA_CHANGED);
                }

                public void UpdateChildListeners_ViewModel_PhotoBackgroundTiles(System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.LocalImageItem> obj) => cache_ViewModel_PhotoBackgroundTiles = obj;

                public void UpdateChildListeners_ViewModel_ReferenceBatchItems(System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.ReferenceBatchItem> obj) => cache_ViewModel_ReferenceBatchItems = obj;

                public void UpdateChildListeners_ViewModel_StyleReferenceTiles(System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.LocalImageItem> obj) => cache_ViewModel_StyleReferenceTiles = obj;

                public void UpdateChildListeners_ViewModel_Image(AIVideoStudio.App.ViewModels.MediaAssetViewModel obj)
                {
                    if (obj == cache_ViewModel_Image) return;
                    if (cache_ViewModel_Image != null) ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel_Image).PropertyChanged -= PropertyChanged_ViewModel_Image;
                    cache_ViewModel_Image = obj;
                    if (obj != null) ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel_Image;
                }

                private void PropertyChanged_ViewModel_Image(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (TryGetBindingObject() is not { } bindings || sender is not global::AIVideoStudio.App.ViewModels.MediaAssetViewModel obj) return;
                    var all = string.IsNullOrEmpty(e.PropertyName);
                    if (all || e.PropertyName == "Errors") bindings.Update_ViewModel_Image_Errors(obj.Errors, DATA_CHANGED);
                    if (all || e.PropertyName == "HasErrors") bindings.Update_ViewModel_Image_HasErrors(obj.HasErrors, DATA_CHANGED);
                }

                public void UpdateChildListeners_ViewModel_ImageTiles(System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.ExtraImageSlot> obj) => cache_ViewModel_ImageTiles = obj;

                public void UpdateChildListeners_LiveVideo(AIVideoStudio.App.ViewModels.LiveVideoViewModel obj)
                {
                    if (obj == cache_LiveVideo) return;
                    if (cache_LiveVideo != null) ((global::System.ComponentModel.INotifyPropertyChanged)cache_LiveVideo).PropertyChanged -= PropertyChanged_LiveVideo;
                    cache_LiveVideo = obj;
                    if (obj != null) ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_LiveVideo;
                }

                private void PropertyChanged_LiveVideo(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (TryGetBindingObject() is not { } bindings || sender is not global::AIVideoStudio.App.ViewModels.LiveVideoViewModel obj) return;
                    var all = string.IsNullOrEmpty(e.PropertyName);
                    if (all || e.PropertyName == "HasReferences") bindings.Update_LiveVideo_HasReferences(obj.HasReferences, DATA_CHANGED);
                    if (all || e.PropertyName == "PriceText") bindings.Update_LiveVideo_PriceText(obj.PriceText, DATA_CHANGED);
                    if (all || e.PropertyName == "CanAdd") bindings.Update_LiveVideo_CanAdd(obj.CanAdd, DATA_CHANGED);
                    if (all || e.PropertyName == "PreviewPath") bindings.Update_LiveVideo_PreviewPath(obj.PreviewPath, DATA_CHANGED);
                    if (all || e.PropertyName == "Selected") bindings.Update_LiveVideo_Selected(obj.Selected, DATA_CHANGED);
                    if (all || e.PropertyName == "CountText") bindings.Update_LiveVideo_CountText(obj.CountText, DATA_CHANGED);
                }

                public void UpdateChildListeners_ProductVideo(AIVideoStudio.App.ViewModels.ProductVideoViewModel obj)
                {
                    if (obj == cache_ProductVideo) return;
                    if (cache_ProductVideo != null) ((global::System.ComponentModel.INotifyPropertyChanged)cache_ProductVideo).PropertyChanged -= PropertyChanged_ProductVideo;
                    cache_ProductVideo = obj;
                    if (obj != null) ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ProductVideo;
                }

                private void PropertyChanged_ProductVideo(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (TryGetBindingObject() is not { } bindings || sender is not global::AIVideoStudio.App.ViewModels.ProductVideoViewModel obj) return;
                    var all = string.IsNullOrEmpty(e.PropertyName);
                    if (all || e.PropertyName == "VideoModeNames") bindings.Update_ProductVideo_VideoModeNames(obj.VideoModeNames, DATA_CHANGED);
                    if (all || e.PropertyName == "VideoModeIndex") bindings.Update_ProductVideo_VideoModeIndex(obj.VideoModeIndex, DATA_CHANGED);
                    if (all || e.PropertyName == "VideoModeDescription") bindings.Update_ProductVideo_VideoModeDescription(obj.VideoModeDescription, DATA_CHANGED);
                    if (all || e.PropertyName == "Theme") bindings.Update_ProductVideo_Theme(obj.Theme, DATA_CHANGED);
                    if (all || e.PropertyName == "Scene") bindings.Update_ProductVideo_Scene(obj.Scene, DATA_CHANGED);
                    if (all || e.PropertyName == "MaterialPaths") bindings.Update_ProductVideo_MaterialPaths(obj.MaterialPaths, DATA_CHANGED);
                    if (all || e.PropertyName == "MaterialSummary") bindings.Update_ProductVideo_MaterialSummary(obj.MaterialSummary, DATA_CHANGED);
                    if (all || e.PropertyName == "HasBackground") bindings.Update_ProductVideo_HasBackground(obj.HasBackground, DATA_CHANGED);
                    if (all || e.PropertyName == "BackgroundSummary") bindings.Update_ProductVideo_BackgroundSummary(obj.BackgroundSummary, DATA_CHANGED);
                    if (all || e.PropertyName == "BackgroundPath") bindings.Update_ProductVideo_BackgroundPath(obj.BackgroundPath, DATA_CHANGED);
                    if (all || e.PropertyName == "FirstFrameFaceNames") bindings.Update_ProductVideo_FirstFrameFaceNames(obj.FirstFrameFaceNames, DATA_CHANGED);
                    if (all || e.PropertyName == "FirstFrameFaceIndex") bindings.Update_ProductVideo_FirstFrameFaceIndex(obj.FirstFrameFaceIndex, DATA_CHANGED);
                    if (all || e.PropertyName == "CanChooseFirstFrameFace") bindings.Update_ProductVideo_CanChooseFirstFrameFace(obj.CanChooseFirstFrameFace, DATA_CHANGED);
                    if (all || e.PropertyName == "ProductImages") bindings.Update_ProductVideo_ProductImages(obj.ProductImages, DATA_CHANGED);
                    if (all || e.PropertyName == "CanAddProductImage") bindings.Update_ProductVideo_CanAddProductImage(obj.CanAddProductImage, DATA_CHANGED);
                    if (all || e.PropertyName == "ProductImageCountText") bindings.Update_ProductVideo_ProductImageCountText(obj.ProductImageCountText, DATA_CHANGED);
                    if (all || e.PropertyName == "RailSessions") bindings.Update_ProductVideo_RailSessions(obj.RailSessions, DATA_CHANGED);
                    if (all || e.PropertyName == "SelectedSession") bindings.Update_ProductVideo_SelectedSession(obj.SelectedSession, DATA_CHANGED);
                    if (all || e.PropertyName == "RailMoreText") bindings.Update_ProductVideo_RailMoreText(obj.RailMoreText, DATA_CHANGED);
                    if (all || e.PropertyName == "HasMoreRailSessions") bindings.Update_ProductVideo_HasMoreRailSessions(obj.HasMoreRailSessions, DATA_CHANGED);
                    if (all || e.PropertyName == "IsBusy") bindings.Update_ProductVideo_IsBusy(obj.IsBusy, DATA_CHANGED);
                    if (all || e.PropertyName == "ProblemText") bindings.Update_ProductVideo_ProblemText(obj.ProblemText, DATA_CHANGED);
                    if (all || e.PropertyName == "HasProblem") bindings.Update_ProductVideo_HasProblem(obj.HasProblem, DATA_CHANGED);
                    if (all || e.PropertyName == "DurationIndex") bindings.Update_ProductVideo_DurationIndex(obj.DurationIndex, DATA_CHANGED);
                    if (all || e.PropertyName == "InputsLocked") bindings.Update_ProductVideo_InputsLocked(obj.InputsLocked, DATA_CHANGED);
                    if (all || e.PropertyName == "VideoResolution") bindings.Update_ProductVideo_VideoResolution(obj.VideoResolution, DATA_CHANGED);
                    if (all || e.PropertyName == "IdentityUrl") bindings.Update_ProductVideo_IdentityUrl(obj.IdentityUrl, DATA_CHANGED);
                    if (all || e.PropertyName == "IdentityPhotoPath") bindings.Update_ProductVideo_IdentityPhotoPath(obj.IdentityPhotoPath, DATA_CHANGED);
                    if (all || e.PropertyName == "IdentityModeIndex") bindings.Update_ProductVideo_IdentityModeIndex(obj.IdentityModeIndex, DATA_CHANGED);
                    if (all || e.PropertyName == "ReplicateReference") bindings.Update_ProductVideo_ReplicateReference(obj.ReplicateReference, DATA_CHANGED);
                    if (all || e.PropertyName == "IsStoryboardRunning") bindings.Update_ProductVideo_IsStoryboardRunning(obj.IsStoryboardRunning, DATA_CHANGED);
                    if (all || e.PropertyName == "HasSelectedScript") bindings.Update_ProductVideo_HasSelectedScript(obj.HasSelectedScript, DATA_CHANGED);
                    if (all || e.PropertyName == "SelectedScript") bindings.Update_ProductVideo_SelectedScript(obj.SelectedScript, DATA_CHANGED);
                    if (all || e.PropertyName == "CurrentLocalVideoPath") bindings.Update_ProductVideo_CurrentLocalVideoPath(obj.CurrentLocalVideoPath, DATA_CHANGED);
                    if (all || e.PropertyName == "VideoError") bindings.Update_ProductVideo_VideoError(obj.VideoError, DATA_CHANGED);
                    if (all || e.PropertyName == "ReferenceVideoPath") bindings.Update_ProductVideo_ReferenceVideoPath(obj.ReferenceVideoPath, DATA_CHANGED);
                    if (all || e.PropertyName == "UseFirstFrame") bindings.Update_ProductVideo_UseFirstFrame(obj.UseFirstFrame, DATA_CHANGED);
                }

                public void UpdateChildListeners_ShootingSettings(AIVideoStudio.App.ViewModels.SettingsViewModel obj)
                {
                    if (obj == cache_ShootingSettings) return;
                    if (cache_ShootingSettings != null) ((global::System.ComponentModel.INotifyPropertyChanged)cache_ShootingSettings).PropertyChanged -= PropertyChanged_ShootingSettings;
                    cache_ShootingSettings = obj;
                    if (obj != null) ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ShootingSettings;
                }

                private void PropertyChanged_ShootingSettings(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (TryGetBindingObject() is not { } bindings || sender is not global::AIVideoStudio.App.ViewModels.SettingsViewModel obj) return;
                    var all = string.IsNullOrEmpty(e.PropertyName);
                    if (all || e.PropertyName == "VideoResolutionIndex") bindings.Update_ShootingSettings_VideoResolutionIndex(obj.VideoResolutionIndex, DATA_CHANGED);
                }

                public void UpdateChildListeners_LiveVideo_References(System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.LiveVideoReference> obj) => cache_LiveVideo_References = obj;

                public void UpdateChildListeners_LiveVideo_Selected(AIVideoStudio.App.ViewModels.LiveVideoReference obj) => cache_LiveVideo_Selected = obj;

                public void UpdateChildListeners_ProductVideo_PlannedCaptions(System.Collections.ObjectModel.ObservableCollection<System.String> obj) => cache_ProductVideo_PlannedCaptions = obj;

                public void UpdateChildListeners_ProductVideo_Scripts(System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.ProductVideoScriptCard> obj) => cache_ProductVideo_Scripts = obj;

                public void UpdateChildListeners_ProductVideo_ShotLines(System.Collections.ObjectModel.ObservableCollection<System.String> obj) => cache_ProductVideo_ShotLines = obj;

                public void UpdateChildListeners_ProductVideo_StoryboardSlots(System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.ProductVideoStoryboardSlot> obj) => cache_ProductVideo_StoryboardSlots = obj;

                public void UpdateChildListeners_ViewModel_Video(AIVideoStudio.App.ViewModels.MediaAssetViewModel obj)
                {
                    if (obj == cache_ViewModel_Video) return;
                    if (cache_ViewModel_Video != null) ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel_Video).PropertyChanged -= PropertyChanged_ViewModel_Video;
                    cache_ViewModel_Video = obj;
                    if (obj != null) ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel_Video;
                }

                private void PropertyChanged_ViewModel_Video(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (TryGetBindingObject() is not { } bindings || sender is not global::AIVideoStudio.App.ViewModels.MediaAssetViewModel obj) return;
                    var all = string.IsNullOrEmpty(e.PropertyName);
                    if (all || e.PropertyName == "Errors") bindings.Update_ViewModel_Video_Errors(obj.Errors, DATA_CHANGED);
                    if (all || e.PropertyName == "HasFile") bindings.Update_ViewModel_Video_HasFile(obj.HasFile, DATA_CHANGED);
                }

                public void UpdateChildListeners_ViewModel_ReferenceVideos(System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.ReferenceVideoItem> obj) => cache_ViewModel_ReferenceVideos = obj;

                public void UpdateChildListeners_ProductVideo_MaterialPaths(System.Collections.ObjectModel.ObservableCollection<System.String> obj) => cache_ProductVideo_MaterialPaths = obj;

                public void UpdateChildListeners_ProductVideo_ProductImages(System.Collections.ObjectModel.ObservableCollection<System.String> obj) => cache_ProductVideo_ProductImages = obj;

                public void UpdateChildListeners_ProductVideo_RailSessions(System.Collections.ObjectModel.ObservableCollection<AIVideoStudio.App.ViewModels.ProductVideoSession> obj) => cache_ProductVideo_RailSessions = obj;

                public void UpdateChildListeners_ProductVideo_SelectedSession(AIVideoStudio.App.ViewModels.ProductVideoSession obj) => cache_ProductVideo_SelectedSession = obj;
            }
        }
    }
}

/*
 * Attaches every event handler the main window needs, once, when WPF finishes initializing the
 * window, so that by the time the user can interact the named XAML elements are already connected
 * to their handlers. All wiring goes through `+=`, which adds to any handlers declared in XAML
 * rather than replacing them, so attaching the same handler twice in either place makes it run
 * twice. The controls fall into groups: window and mouse tracking, menu items, the canvas and tab
 * control, four edge groups of step buttons, and the P, A, B and T panels of list boxes, buttons,
 * sliders and text boxes.
 */
using System;
using System.Windows;

namespace OfficeShapeTool
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        //--------------
        protected override void OnInitialized(EventArgs e)
        {
            // The base call runs first so the Initialized event still fires for any listeners. The
            // named elements used below are already assigned here because XAML loading completes
            // before initialization is signalled.
            base.OnInitialized(e);

            Window1.SizeChanged += Window_SizeChanged;
            Window1.Closed += Window_Closed;
            // The Preview events tunnel from the window down to the element under the pointer. The
            // window therefore sees left-button presses and releases before child controls can
            // mark them handled.
            Window1.PreviewMouseLeftButtonDown += Window1_PreviewMouseLeftButtonDown;
            Window1.PreviewMouseLeftButtonUp += Window_PreviewMouseLeftButtonUp;
            Window1.MouseMove += Window1_MouseMove;
            Window1.MouseLeave += Window1_MouseLeave;
            Window1.MouseEnter += Window1_MouseEnter;

            MenuItem1.Click += MenuItem1_Click;
            MenuItem2.Click += MenuItem2_Click;
            MenuItem4.Click += MenuItem4_Click;
            MenuItem3.Click += MenuItem3_Click;

            // The right-button press uses the tunnelling Preview event, so the canvas receives it
            // even when a shape on the canvas would otherwise consume the click.
            Canvas1.PreviewMouseRightButtonDown += Canvas1_PreviewMouseRightButtonDown;
            TabControl1.SelectionChanged += TabControl1_SelectionChanged;

            // Only Checked is wired here. Within a radio group, checking one button unchecks the
            // others, so each button's Checked handler is the one signal of a choice.
            RadioButtonY1.Checked += RadioButtonY1_Checked;
            RadioButtonY2.Checked += RadioButtonY2_Checked;
            RadioButtonY3.Checked += RadioButtonY3_Checked;

            // Each of the sixteen edge buttons (four per side, top through left) has its own click
            // handler rather than one shared handler.
            ButtonTopDec1.Click += ButtonTopDec1_Click;
            ButtonTopInc1.Click += ButtonTopInc1_Click;
            ButtonTopDec5.Click += ButtonTopDec5_Click;
            ButtonTopInc5.Click += ButtonTopInc5_Click;

            ButtonRightDec1.Click += ButtonRightDec1_Click;
            ButtonRightInc1.Click += ButtonRightInc1_Click;
            ButtonRightDec5.Click += ButtonRightDec5_Click;
            ButtonRightInc5.Click += ButtonRightInc5_Click;

            ButtonBottomDec1.Click += ButtonBottomDec1_Click;
            ButtonBottomInc1.Click += ButtonBottomInc1_Click;
            ButtonBottomDec5.Click += ButtonBottomDec5_Click;
            ButtonBottomInc5.Click += ButtonBottomInc5_Click;

            ButtonLeftDec1.Click += ButtonLeftDec1_Click;
            ButtonLeftInc1.Click += ButtonLeftInc1_Click;
            ButtonLeftDec5.Click += ButtonLeftDec5_Click;
            ButtonLeftInc5.Click += ButtonLeftInc5_Click;

            ListBoxP1.SelectionChanged += ListBoxP1_SelectionChanged;
            ButtonPadd.Click += ButtonPadd_Click;
            ButtonPdel.Click += ButtonPdel_Click;
            ButtonPdelAll.Click += ButtonPdelAll_Click;
            ButtonPchg.Click += ButtonPchg_Click;
            SliderP1.ValueChanged += SliderP1_ValueChanged;
            // TextBoxP1_PreviewTextInput is also attached to every P, A and B text box below, so a
            // change to it affects all of them. PreviewTextInput fires before the typed text is
            // inserted, and setting e.Handled there blocks the insertion.
            TextBoxP1.PreviewTextInput += TextBoxP1_PreviewTextInput;
            // Key-up handlers stay per text box, unlike the shared text-input filter, so each box
            // can act on its own paired slider after the user types.
            TextBoxP1.PreviewKeyUp += TextBoxP1_PreviewKeyUp;
            SliderP2.ValueChanged += SliderP2_ValueChanged;
            TextBoxP2.PreviewTextInput += TextBoxP1_PreviewTextInput;
            TextBoxP2.PreviewKeyUp += TextBoxP2_PreviewKeyUp;
            SliderP3.ValueChanged += SliderP3_ValueChanged;
            TextBoxP3.PreviewTextInput += TextBoxP1_PreviewTextInput;
            TextBoxP3.PreviewKeyUp += TextBoxP3_PreviewKeyUp;

            ListBoxA1.SelectionChanged += ListBoxA1_SelectionChanged;
            ButtonAadd.Click += ButtonAadd_Click;
            ButtonAdel.Click += ButtonAdel_Click;
            ButtonAdelAll.Click += ButtonAdelAll_Click;
            ButtonAchg.Click += ButtonAchg_Click;
            // Checked fires only when the box becomes checked, so Unchecked is wired separately to
            // catch the reverse change.
            CheckBoxA3.Checked += CheckBoxA3_Checked;
            CheckBoxA3.Unchecked += CheckBoxA3_Unchecked;
            SliderA1.ValueChanged += SliderA1_ValueChanged;
            TextBoxA1.PreviewTextInput += TextBoxP1_PreviewTextInput;
            // Besides the slider and key-up pairing, each A text box also listens for GotFocus
            // through its own handler.
            TextBoxA1.GotFocus += TextBoxA1_GotFocus;
            TextBoxA1.PreviewKeyUp += TextBoxA1_PreviewKeyUp;
            SliderA2.ValueChanged += SliderA2_ValueChanged;
            TextBoxA2.PreviewTextInput += TextBoxP1_PreviewTextInput;
            TextBoxA2.GotFocus += TextBoxA2_GotFocus;
            TextBoxA2.PreviewKeyUp += TextBoxA2_PreviewKeyUp;
            SliderA3.ValueChanged += SliderA3_ValueChanged;
            TextBoxA3.PreviewTextInput += TextBoxP1_PreviewTextInput;
            TextBoxA3.GotFocus += TextBoxA3_GotFocus;
            TextBoxA3.PreviewKeyUp += TextBoxA3_PreviewKeyUp;
            SliderA4.ValueChanged += SliderA4_ValueChanged;
            TextBoxA4.PreviewTextInput += TextBoxP1_PreviewTextInput;
            TextBoxA4.GotFocus += TextBoxA4_GotFocus;
            TextBoxA4.PreviewKeyUp += TextBoxA4_PreviewKeyUp;
            SliderA5.ValueChanged += SliderA5_ValueChanged;
            TextBoxA5.PreviewTextInput += TextBoxP1_PreviewTextInput;
            TextBoxA5.GotFocus += TextBoxA5_GotFocus;
            TextBoxA5.PreviewKeyUp += TextBoxA5_PreviewKeyUp;
            SliderA6.ValueChanged += SliderA6_ValueChanged;
            TextBoxA6.PreviewTextInput += TextBoxP1_PreviewTextInput;
            TextBoxA6.GotFocus += TextBoxA6_GotFocus;
            TextBoxA6.PreviewKeyUp += TextBoxA6_PreviewKeyUp;

            ListBoxB1.SelectionChanged += ListBoxB1_SelectionChanged;
            ButtonBadd.Click += ButtonBadd_Click;
            ButtonBdel.Click += ButtonBdel_Click;
            ButtonBdelAll.Click += ButtonBdelAll_Click;
            ButtonBchg.Click += ButtonBchg_Click;
            CheckBoxB3.Checked += CheckBoxB3_Checked;
            CheckBoxB3.Unchecked += CheckBoxB3_Unchecked;
            // The B panel wires slider and text-box sets only for indices 1, 4, 5 and 6, each
            // following the same three-handler pattern as the A panel.
            SliderB1.ValueChanged += SliderB1_ValueChanged;
            TextBoxB1.PreviewTextInput += TextBoxP1_PreviewTextInput;
            TextBoxB1.GotFocus += TextBoxB1_GotFocus;
            TextBoxB1.PreviewKeyUp += TextBoxB1_PreviewKeyUp;
            SliderB4.ValueChanged += SliderB4_ValueChanged;
            TextBoxB4.PreviewTextInput += TextBoxP1_PreviewTextInput;
            TextBoxB4.GotFocus += TextBoxB4_GotFocus;
            TextBoxB4.PreviewKeyUp += TextBoxB4_PreviewKeyUp;
            SliderB5.ValueChanged += SliderB5_ValueChanged;
            TextBoxB5.PreviewTextInput += TextBoxP1_PreviewTextInput;
            TextBoxB5.GotFocus += TextBoxB5_GotFocus;
            TextBoxB5.PreviewKeyUp += TextBoxB5_PreviewKeyUp;
            SliderB6.ValueChanged += SliderB6_ValueChanged;
            TextBoxB6.PreviewTextInput += TextBoxP1_PreviewTextInput;
            TextBoxB6.GotFocus += TextBoxB6_GotFocus;
            TextBoxB6.PreviewKeyUp += TextBoxB6_PreviewKeyUp;

            ListBoxT1.SelectionChanged += ListBoxT1_SelectionChanged;
            ButtonTchg.Click += ButtonTchg_Click;
            RadioButtonT1.Checked += RadioButtonT1_Checked;
            ListBoxT2.SelectionChanged += ListBoxT2_SelectionChanged;
            // The T list boxes each take a GotFocus handler next to SelectionChanged. Focus
            // arriving on a list without the selection changing therefore still reaches the code.
            ListBoxT2.GotFocus += ListBoxT2_GotFocus;
            ButtonT2.Click += ButtonT2_Click;
            ButtonT3.Click += ButtonT3_Click;
            ListBoxT3.SelectionChanged += ListBoxT3_SelectionChanged;
            ListBoxT3.GotFocus += ListBoxT3_GotFocus;
            // MouseDoubleClick is raised by the list box itself, so a double-click anywhere inside
            // ListBoxT3 reaches this handler, not only one on a specific item.
            ListBoxT3.MouseDoubleClick += ListBoxT3_MouseDoubleClick;
            RadioButtonT2.Checked += RadioButtonT2_Checked;
            ListBoxT4.SelectionChanged += ListBoxT4_SelectionChanged;
            ListBoxT4.GotFocus += ListBoxT4_GotFocus;
            ButtonT4.Click += ButtonT4_Click;
            ButtonT5.Click += ButtonT5_Click;
            ListBoxT5.SelectionChanged += ListBoxT5_SelectionChanged;
            ListBoxT5.GotFocus += ListBoxT5_GotFocus;
            // ListBoxT5 repeats the double-click wiring of ListBoxT3, pairing with buttons T4 and
            // T5 as T3 pairs with T2 and T3.
            ListBoxT5.MouseDoubleClick += ListBoxT5_MouseDoubleClick;
        }
    }
}

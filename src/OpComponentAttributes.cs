/*
 * Draws and drives a custom Grasshopper component face for an optimization component. The face is
 * a capsule with labelled boxes for variables and objectives, plus a simulator box and a results
 * box in the Vopossum variant. Wires and highlight boxes run from it to the document objects whose
 * Guids the owner keeps in VariableGuids, ObjectiveGuids and SimulatorGuids. Every box, grip and
 * wire position is recomputed from Bounds on each access. Left-dragging from a grip hands the
 * canvas to a linker interaction, and right-clicking a box builds an InputMenu subclass whose
 * handlers edit the owner's Guid list under an undo record, then expire layout and repaint. The
 * menus report back through the shared _highlightedItem and _dropDownMenuShown fields, and
 * tooltips rely on IsTooltipRegion setting _opossumTooltipMode before SetupTooltip reads it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;

namespace Opossum2_0_Proto_A
{
  /// <summary>
  /// Replaces the standard component drawing and mouse handling. It holds a typed reference to the
  /// owning OptimizationComponent so it can read its Guid lists and its IsMopossum and IsVopossum
  /// flags.
  /// </summary>
  public class OpComponentAttributes : GH_ComponentAttributes
  {
    /// <summary>
    /// Right-click menu for the variables box. It is the only menu that restricts candidates by
    /// object type and that shows the "add all" item.
    /// </summary>
    private sealed class VariablesMenu : InputMenu
    {
      /// <summary>
      /// Counts taken once in the constructor. The enabled states of the add items reflect the
      /// document as it was when the menu was built, not when an item is clicked.
      /// </summary>
      private SliderStatisticsStruct sliderStatistics;

      public VariablesMenu(OpComponentAttributes _componentAttributes)
        : base(_componentAttributes)
      {
        // With this criterion in the list, AddLinks only accepts number sliders and objects whose
        // ComponentGuid matches the gene pool Guid from the resources.
        SelectionCriteria.Add(sliderOnlyCriterion);
        // The menu's add and remove handlers edit the list returned by the owner's VariableGuids
        // property.
        InputGuids = componentAttributes.optimizationOwner.VariableGuids;
        // Index 0 is the "add all" item, which the base constructor hides by default.
        flag_ShowMenuItems[0] = true;
        strMenuTexts[0] = Resources.OpossumAttribs_ToolStripVariableMenuItem1_Text;
        strMenuTexts[1] = Resources.OpossumAttribs_ToolStripVariableMenuItem2_Text;
        strMenuTexts[2] = Resources.OpossumAttribs_ToolStripVariableMenuItem3_Text;
        strMenuTexts[3] = Resources.OpossumAttribs_ToolStripVariableMenuItem4_Text;
        strMenuTexts[4] = Resources.OpossumAttribs_ToolStripVariableMenuItem5_Text;
        strSetInput = Resources.OpossumComponent_UndoEvents_SetVariable;
        strRemoveInput = Resources.OpossumComponent_UndoEvents_RemoveVariable;
        // Must run after componentAttributes is set by the base constructor, because it reads the
        // owner's document.
        sliderStatistics = GetSliderStatistics();
      }

      /// <summary>
      /// The "add all" item is enabled when the document held at least one slider or gene pool at
      /// construction time.
      /// </summary>
      protected override bool MenuAddAllLinksEnabled()
      {
        return sliderStatistics.HasAnySliders();
      }

      /// <summary>
      /// Replaces the base check, which accepts any selected object, with one limited to selected
      /// sliders and gene pools.
      /// </summary>
      protected override bool MenuAddSelectedLinksEnabled()
      {
        return sliderStatistics.HasSelectedSliders();
      }

      /// <summary>
      /// Scans every document object once. If the owner is not attached to a document, the returned
      /// struct has all counters at zero, so both add items end up disabled.
      /// </summary>
      private SliderStatisticsStruct GetSliderStatistics()
      {
        SliderStatisticsStruct stats = new SliderStatisticsStruct();

        GH_Document doc = componentAttributes.Owner.OnPingDocument();
        if (doc == null)
          return stats;

        foreach (IGH_DocumentObject obj in doc.Objects)
        {
          // The same two type tests as sliderOnlyCriterion, so the counts match what AddLinks
          // would accept.
          if (obj.ComponentGuid == GH_NumberSlider.SliderGuid || obj.ComponentGuid == new Guid(Resources.OpossumAttribs_ComponentGuids_GenePool))
            stats.AddSlider(obj, componentAttributes.optimizationOwner);
        }

        return stats;
      }

      /// <summary>
      /// Three cascading counters. Each one is a subset of the one before it.
      /// </summary>
      private struct SliderStatisticsStruct
      {
        private int _numberOfSliders;
        private int _numberOfSelectedSliders;
        private int _numberOfSelectedOwnedSliders;

        public bool HasAnySliders()
        {
          return _numberOfSliders > 0;
        }

        public bool HasSelectedSliders()
        {
          return _numberOfSelectedSliders > 0;
        }

        public bool HasSelectedOwnedSliders()
        {
          return _numberOfSelectedOwnedSliders > 0;
        }

        /// <summary>
        /// A slider bumps the first counter, then the second only if it is selected, then the third
        /// only if its instance Guid is already a variable. For example, five sliders with two
        /// selected, one of which is linked, give the counts 5, 2 and 1.
        /// </summary>
        public void AddSlider(IGH_DocumentObject slider, OptimizationComponent component)
        {
          _numberOfSliders += 1;
          if (!slider.Attributes.Selected)
            return;
          _numberOfSelectedSliders += 1;
          if (!component.VariableGuids.Contains(slider.InstanceGuid))
            return;
          _numberOfSelectedOwnedSliders += 1;
        }
      }

      /// <summary>
      /// Passed to AddLinks through SelectionCriteria and AND-ed with the other criteria there.
      /// </summary>
      private bool sliderOnlyCriterion(IGH_DocumentObject docobj)
      {
        return docobj.ComponentGuid == GH_NumberSlider.SliderGuid || docobj.ComponentGuid == new Guid(Resources.OpossumAttribs_ComponentGuids_GenePool);
      }
    }

    /// <summary>
    /// Objectives menu. It adds no selection criteria and keeps "add all" hidden, so its add item
    /// links any selected document object regardless of type.
    /// </summary>
    private sealed class ObjectivesMenu : InputMenu
    {
      public ObjectivesMenu(OpComponentAttributes _componentAttributes)
        : base(_componentAttributes)
      {
        InputGuids = componentAttributes.optimizationOwner.ObjectiveGuids;
        strMenuTexts[1] = Resources.OpossumAttribs_ToolStripObjectiveMenuItem2_Text;
        strMenuTexts[2] = Resources.OpossumAttribs_ToolStripObjectiveMenuItem3_Text;
        strMenuTexts[3] = Resources.OpossumAttribs_ToolStripObjectiveMenuItem4_Text;
        strMenuTexts[4] = Resources.OpossumAttribs_ToolStripObjectiveMenuItem5_Text;
        strSetInput = Resources.OpossumComponent_UndoEvents_SetObjective;
        strRemoveInput = Resources.OpossumComponent_UndoEvents_RemoveObjective;
      }
    }

    /// <summary>
    /// Simulators menu. Like the objectives menu, it has no type criterion, so adding takes every
    /// selected object.
    /// </summary>
    private sealed class SimulatorsMenu : InputMenu
    {
      public SimulatorsMenu(OpComponentAttributes _componentAttributes)
        : base(_componentAttributes)
      {
        InputGuids = componentAttributes.optimizationOwner.SimulatorGuids;
        strMenuTexts[1] = Resources.OpossumAttribs_ToolStripSimulatorMenuItem2_Text;
        strMenuTexts[2] = Resources.OpossumAttribs_ToolStripSimulatorMenuItem3_Text;
        strMenuTexts[3] = Resources.OpossumAttribs_ToolStripSimulatorMenuItem4_Text;
        strMenuTexts[4] = Resources.OpossumAttribs_ToolStripSimulatorMenuItem5_Text;
        strSetInput = Resources.OpossumComponent_UndoEvents_SetSimulator;
        strRemoveInput = Resources.OpossumComponent_UndoEvents_RemoveSimulator;
      }
    }

    /// <summary>
    /// Shared menu logic. Subclasses fill InputGuids, the texts and the flags in their
    /// constructors, and Show builds a fresh ToolStripDropDownMenu from them on each right-click.
    /// </summary>
    private abstract class InputMenu
    {
      /// <summary>
      /// A predicate over document objects. AddLinks requires all of them to return true.
      /// </summary>
      public delegate bool SelectionCriterion(IGH_DocumentObject docobj);

      protected OpComponentAttributes componentAttributes;

      public string strSetInput;

      public string strRemoveInput;

      /// <summary>
      /// The Guid list being edited. The base constructor assigns an empty list, which every
      /// subclass constructor replaces with one of the owner's lists.
      /// </summary>
      public List<Guid> InputGuids;

      /// <summary>
      /// Five visibility flags in a fixed order: add all, add selected, remove-one submenu, remove
      /// all, remove selected. By default all but the first are shown.
      /// </summary>
      public List<bool> flag_ShowMenuItems;

      /// <summary>
      /// Item captions, indexed in parallel with flag_ShowMenuItems. Subclasses overwrite the
      /// entries they want to change.
      /// </summary>
      public List<string> strMenuTexts;

      /// <summary>
      /// Starts empty. In that case AddLinks treats every object as qualified unless the
      /// selected-only criterion is added.
      /// </summary>
      public List<SelectionCriterion> SelectionCriteria;

      public InputMenu(OpComponentAttributes _componentAttributes)
      {
        componentAttributes = _componentAttributes;

        SelectionCriteria = new List<SelectionCriterion>();
        InputGuids = new List<Guid>();
        flag_ShowMenuItems = new List<bool>() { false, true, true, true, true };
        strMenuTexts = new List<string>
        {
          Resources.OpossumAttribs_ToolStripGenericMenuItem1_Text,
          Resources.OpossumAttribs_ToolStripGenericMenuItem2_Text,
          Resources.OpossumAttribs_ToolStripGenericMenuItem3_Text,
          Resources.OpossumAttribs_ToolStripGenericMenuItem4_Text,
          Resources.OpossumAttribs_ToolStripGenericMenuItem5_Text
        };
      }

      protected virtual void MenuAddSelectedLinks(Object sender, EventArgs e)
      {
        AddLinks(true);
      }

      /// <summary>
      /// Enabled when the document contains at least one selected object of any kind. It is false
      /// when the owner has no document.
      /// </summary>
      protected virtual bool MenuAddSelectedLinksEnabled()
      {
        GH_Document doc = componentAttributes.Owner.OnPingDocument();
        if (doc is null)
          return false;

        foreach (IGH_DocumentObject docobj in doc.Objects)
        {
          if (selectedOnlyCriterion(docobj))
            return true;
        }
        return false;
      }

      protected virtual void MenuAddAllLinks(Object sender, EventArgs e)
      {
        AddLinks(false);
      }

      /// <summary>
      /// Disabled by default. This has no effect unless a subclass also sets flag_ShowMenuItems[0].
      /// </summary>
      protected virtual bool MenuAddAllLinksEnabled()
      {
        return false;
      }

      /// <summary>
      /// The sender's Tag was set to the linked Guid when Show built the item. Storing it makes the
      /// post-paint handler outline that object.
      /// </summary>
      protected virtual void MenuRemoveLinkMouseEnter(Object sender, EventArgs e)
      {
        ToolStripItem menuitem = (ToolStripItem)sender;
        componentAttributes._highlightedItem = (Guid)menuitem.Tag;
        Instances.InvalidateCanvas();
      }

      protected virtual void MenuRemoveLinkMouseLeave(Object sender, EventArgs e)
      {
        componentAttributes._highlightedItem = Guid.Empty;
        Instances.InvalidateCanvas();
      }

      /// <summary>
      /// Removes the single Guid carried by the clicked submenu item. If the Guid is no longer in
      /// the list, List.Remove simply returns false.
      /// </summary>
      protected virtual void MenuRemoveLink(Object sender, EventArgs e)
      {
        ToolStripMenuItem item = sender as ToolStripMenuItem;
        if (item == null)
          return;

        // The undo record is taken before the list changes, so undoing restores the earlier links.
        componentAttributes.Owner.RecordUndoEvent(strRemoveInput);

        // Remove object from InputGuids
        InputGuids.Remove((Guid)item.Tag);
        componentAttributes.ExpireLayout();
        Instances.InvalidateCanvas();
      }

      /// <summary>
      /// Empties the list with a single undo record.
      /// </summary>
      protected virtual void MenuRemoveAllLinks(Object sender, EventArgs e)
      {
        componentAttributes.Owner.RecordUndoEvent(strRemoveInput);

        InputGuids.Clear();
        componentAttributes.ExpireLayout();
        Instances.InvalidateCanvas();
      }

      /// <summary>
      /// Walks the document rather than the list, so the loop never modifies the collection it is
      /// iterating. An undo record is written even when no selected object is linked.
      /// </summary>
      protected virtual void MenuRemoveSelectedLinks(Object sender, EventArgs e)
      {
        GH_Document doc = componentAttributes.Owner.OnPingDocument();
        if (doc is null)
          return;

        componentAttributes.Owner.RecordUndoEvent(strRemoveInput);

        // Remove selected objects from Guids
        foreach (IGH_DocumentObject docobj in doc.Objects)
        {
          if (docobj.Attributes.Selected && InputGuids.Contains(docobj.InstanceGuid))
          {
            InputGuids.Remove(docobj.InstanceGuid);
          }
        }
        componentAttributes.ExpireLayout();
        Instances.InvalidateCanvas();
      }

      /// <summary>
      /// Both of the remove-all and remove-selected items share this test: they are enabled
      /// whenever anything is linked.
      /// </summary>
      protected virtual bool MenuRemoveLinkEnabled()
      {
        return InputGuids.Count > 0;
      }

      protected virtual bool MenuRemoveAllLinksEnabled()
      {
        return MenuRemoveLinkEnabled();
      }

      protected virtual bool MenuRemoveSelectedLinksEnabled()
      {
        return MenuRemoveLinkEnabled();
      }

      /// <summary>
      /// Runs after the canvas paints its objects while a menu is open. It draws a dark red frame
      /// three units outside the hovered link target. The frame is not drawn when nothing is
      /// hovered or when the Guid cannot be found as a top-level object.
      /// </summary>
      protected virtual void MenuCanvasPostPaintEventHandler(GH_Canvas sender)
      {
        if (componentAttributes._highlightedItem == Guid.Empty)
          return;

        GH_Document doc = componentAttributes.Owner.OnPingDocument();
        if (doc is null)
          return;

        if (doc.FindObject(componentAttributes._highlightedItem, true) is null)
          return;

        Guid id = componentAttributes._highlightedItem;
        Rectangle target = GH_Convert.ToRectangle(doc.FindObject(id, true).Attributes.Bounds);
        target.Inflate(3, 3);
        // A new pen is created and disposed on each paint, unlike the cached static pens of the
        // outer class.
        Pen pen = new Pen(Color.DarkRed, 3.0f);
        sender.Graphics.DrawRectangle(pen, target);
        pen.Dispose();
      }

      /// <summary>
      /// Undoes the subscriptions made in Show. Without this, every closed menu would leave a
      /// post-paint handler drawing highlights, and right mouse-up would stay swallowed.
      /// </summary>
      protected virtual void MenuClosingEventHandler(Object sender, ToolStripDropDownClosingEventArgs e)
      {
        componentAttributes._highlightedItem = Guid.Empty;

        // remove the events
        ((ToolStripDropDown)sender).Closing -= MenuClosingEventHandler;
        Instances.ActiveCanvas.CanvasPostPaintObjects -= MenuCanvasPostPaintEventHandler;

        Instances.InvalidateCanvas();
        componentAttributes._dropDownMenuShown = false;
      }

      /// <summary>
      /// Adds the Guid of each document object that passes every criterion. The loop stops testing
      /// one object at its first failing criterion. Guids already in the list are skipped, so
      /// repeated adds never create duplicates.
      /// </summary>
      protected virtual void AddLinks(bool selectedOnly)
      {
        // Copies the criteria so that adding the selected-only test does not permanently change
        // SelectionCriteria for later calls.
        List<SelectionCriterion> criteria = new List<SelectionCriterion>(SelectionCriteria);
        if (selectedOnly)
          criteria.Add(selectedOnlyCriterion);

        GH_Document doc = componentAttributes.Owner.OnPingDocument();
        if (doc is null)
          return;

        // Recorded only after the document check, so a detached owner leaves no empty undo step.
        componentAttributes.Owner.RecordUndoEvent(strSetInput);

        foreach (IGH_DocumentObject docobj in doc.Objects)
        {
          bool obj_is_qualified = true;
          foreach (SelectionCriterion criteria_c in criteria)
          {
            obj_is_qualified &= criteria_c(docobj);
            // Why waste time, it's already false
            if (!obj_is_qualified)
              break;
          }

          // Add to GuidList if does not exist in GuidList *already*
          if (obj_is_qualified && !InputGuids.Contains(docobj.InstanceGuid))
          {
            InputGuids.Add(docobj.InstanceGuid);
          }
        }
        componentAttributes.ExpireLayout();
        Instances.InvalidateCanvas();
      }

      private bool selectedOnlyCriterion(IGH_DocumentObject docobj)
      {
        return docobj.Attributes.Selected;
      }

      // Can be overriden
      protected virtual String SubMenuGetNickName(IGH_DocumentObject docobj)
      {
        return docobj.NickName;
      }

      /// <summary>
      /// Builds and opens the menu at a point in control coordinates. Each item's enabled state is
      /// evaluated once here, and the handlers are wired to this InputMenu instance.
      /// </summary>
      public void Show(Point pt)
      {
        GH_Document doc = componentAttributes.Owner.OnPingDocument();
        if (doc is null)
          return;

        // Tooltips are turned on and the image margin is dropped, because the items carry no
        // icons.
        ToolStripDropDownMenu menu = new ToolStripDropDownMenu
        {
          ShowItemToolTips = true,
          ShowImageMargin = false
        };

        //Action for "Add all links"
        if (flag_ShowMenuItems[0])
          GH_DocumentObject.Menu_AppendItem(menu, strMenuTexts[0], MenuAddAllLinks, MenuAddAllLinksEnabled());
        // Action for "Add selected
        if (flag_ShowMenuItems[1])
          GH_DocumentObject.Menu_AppendItem(menu, strMenuTexts[1], MenuAddSelectedLinks, MenuAddSelectedLinksEnabled());
        // The separator appears only when at least one add item was added above it.
        if (flag_ShowMenuItems[0] || flag_ShowMenuItems[1])
          GH_DocumentObject.Menu_AppendSeparator(menu);

        // Prepare to get the text for the submenu
        ToolStripMenuItem subMenu_removelink = null;
        if (flag_ShowMenuItems[2])
        {
          // The submenu parent does nothing on click. Its children do the removing. It is disabled
          // when the list is empty.
          subMenu_removelink = GH_DocumentObject.Menu_AppendItem(menu, strMenuTexts[2], (Object sender, EventArgs args) => { }, MenuRemoveLinkEnabled());
          foreach (Guid id in InputGuids)
          {
            // A linked Guid may name a top-level object or a parameter inside a component. The
            // second lookup covers the parameter case, and a Guid that neither lookup finds gets
            // no submenu entry.
            IGH_DocumentObject docobj = (doc.FindObject(id, true));
            if (docobj is null)
            {
              // Guid is not on the canvas, it is probably a parameter, so get that
              docobj = doc.FindAttribute(id)?.DocObject;
            }
            if (docobj != null)
            {
              String nname = SubMenuGetNickName(docobj);
              ToolStripMenuItem mitem = GH_DocumentObject.Menu_AppendItem(subMenu_removelink.DropDown, nname, MenuRemoveLink);
              // The Guid travels on the Tag so the click and hover handlers know which link to act
              // on.
              mitem.Tag = id;
              mitem.MouseEnter += MenuRemoveLinkMouseEnter;
              mitem.MouseLeave += MenuRemoveLinkMouseLeave;
            }
          }
        }
        // Actions for clear links
        if (flag_ShowMenuItems[3])
          GH_DocumentObject.Menu_AppendItem(menu, strMenuTexts[3], MenuRemoveAllLinks, MenuRemoveAllLinksEnabled());
        if (flag_ShowMenuItems[4])
          GH_DocumentObject.Menu_AppendItem(menu, strMenuTexts[4], MenuRemoveSelectedLinks, MenuRemoveSelectedLinksEnabled());

        // Show
        menu.Closing += MenuClosingEventHandler;
        // Show does not block. The flag and paint handler set below stay active until
        // MenuClosingEventHandler runs.
        menu.Show(Instances.ActiveCanvas, pt);
        // Read by RespondToMouseUp to swallow right-button releases while this menu is open.
        componentAttributes._dropDownMenuShown = true;
        Instances.ActiveCanvas.CanvasPostPaintObjects += MenuCanvasPostPaintEventHandler;
      }
    }

    /// <summary>
    /// Passes through the owner's variant flag.
    /// </summary>
    public bool IsMopossum
    {
      get
      {
        return optimizationOwner.IsMopossum;
      }
    }

    /// <summary>
    /// The Vopossum variant adds the simulator and results boxes, a larger capsule, and rendering
    /// of the first output parameter.
    /// </summary>
    public bool IsVopossum
    {
      get
      {
        return optimizationOwner.IsVopossum;
      }
    }

    /// <summary>
    /// The same object as the base class Owner, typed so its Guid lists and window methods can be
    /// reached.
    /// </summary>
    private OptimizationComponent optimizationOwner;

    /// <summary>
    /// The Guid of the link target under the mouse in an open remove submenu. Guid.Empty means
    /// nothing is highlighted.
    /// </summary>
    private Guid _highlightedItem;

    /// <summary>
    /// Set by IsTooltipRegion and read by SetupTooltip to pick the tooltip text.
    /// </summary>
    private OpossumTooltipMode _opossumTooltipMode;

    /// <summary>
    /// True between InputMenu.Show and that menu's Closing event.
    /// </summary>
    private bool _dropDownMenuShown;

    /// <summary>
    /// The size is fixed once here from the variant, so switching IsVopossum later does not resize
    /// the capsule.
    /// </summary>
    public OpComponentAttributes(OptimizationComponent optimizationComponent)
       : base(optimizationComponent)
    {
      _opossumTooltipMode = OpossumTooltipMode.None;
      _highlightedItem = Guid.Empty;

      optimizationOwner = optimizationComponent;

      // size the capsule
      if (IsVopossum)
        m_Size = new SizeF(140, 70);
      else
        m_Size = new SizeF(100, 40);
    }

    /// <summary>
    /// The capsule rectangle before parameter layout, anchored at Pivot with the fixed m_Size.
    /// </summary>
    private RectangleF innerBounds
    {
      get
      {
        return new RectangleF(Pivot, m_Size);
      }
    }

    /// <summary>
    /// Places a 65 by 20 label box by key inside Bounds. Any unknown key leaves X and Y at zero.
    /// For example, with Bounds 70 tall starting at Top 0, "V" sits at Y 0, "S" at about 23.3, and
    /// "O" at about 46.7. In the non-Vopossum variant, 40 tall, "O" sits at Y 20.
    /// </summary>
    private RectangleF CreateParamTextBox(string name)
    {
      RectangleF textbox_geometry = new RectangleF();
      textbox_geometry.Width = 65.0f;
      textbox_geometry.Height = 20.0f;

      switch (name)
      {
        case "V":
          {
            textbox_geometry.X = Bounds.Left + 5;
            textbox_geometry.Y = Bounds.Top;
            break;
          }
        case "S":
          {
            textbox_geometry.X = Bounds.Left + 5;
            textbox_geometry.Y = Bounds.Top + (Bounds.Bottom - Bounds.Top) / 3;
            break;
          }
        case "O":
          {
            textbox_geometry.X = Bounds.Left + 5;
            // Without the simulator row there are only two rows, so the objective box moves up to
            // the middle.
            if (IsVopossum)
              textbox_geometry.Y = Bounds.Top + (Bounds.Bottom - Bounds.Top) * 2 / 3;
            else
              textbox_geometry.Y = Bounds.Top + (Bounds.Bottom - Bounds.Top) / 2;
            break;
          }
        case "OD":
          {
            // The results box is right-aligned with a 5-unit margin, on the same row as the
            // simulator box.
            textbox_geometry.X = Bounds.Right - textbox_geometry.Width - 5;
            textbox_geometry.Y = Bounds.Top + (Bounds.Bottom - Bounds.Top) / 3;
            break;
          }
        default:
          {
            break;
          }
      }

      return textbox_geometry;
    }

    public RectangleF VariablesBox
    {
      get
      {
        return CreateParamTextBox("V");
      }
    }

    public RectangleF ObjectiveBox
    {
      get
      {
        return CreateParamTextBox("O");
      }
    }

    public RectangleF SimulatorBox
    {
      get
      {
        return CreateParamTextBox("S");
      }
    }

    public RectangleF OutputDataBox
    {
      get
      {
        return CreateParamTextBox("OD");
      }
    }

    /// <summary>
    /// The area that shows the main component tooltip. With Bounds 100 wide starting at Left 0, X
    /// is 100 - 50 - 14 = 36. It therefore overlaps the left-hand label boxes, which
    /// IsTooltipRegion tests first.
    /// </summary>
    public RectangleF OpossumBox
    {
      get
      {
        return new RectangleF
        {
          Width = Bounds.Height - 10,
          Height = 50,
          Y = Bounds.Top + 5,
          X = Bounds.Right - Bounds.Width / 2 - 14
        };
      }
    }

    /// <summary>
    /// On the left edge, vertically centred on the variables box.
    /// </summary>
    public PointF VariablesGrip
    {
      get
      {
        return new PointF(Bounds.Left, VariablesBox.Y + 0.5f * VariablesBox.Height);
      }
    }

    public PointF SimulatorGrip
    {
      get
      {
        return new PointF(Bounds.Left, SimulatorBox.Y + 0.5f * SimulatorBox.Height);
      }
    }

    /// <summary>
    /// On the bottom edge, horizontally centred on the objective box, so objective wires leave
    /// downward.
    /// </summary>
    public PointF ObjectiveGrip
    {
      get
      {
        return new PointF(ObjectiveBox.Left + ObjectiveBox.Width / 2, Bounds.Bottom);
      }
    }

    /// <summary>
    /// On the right edge, centred on the results box.
    /// </summary>
    public PointF OutputDataGrip
    {
      get
      {
        return new PointF(Bounds.Right, OutputDataBox.Y + 0.5f * OutputDataBox.Height);
      }
    }

    /// <summary>
    /// The brushes and pens below are created lazily on first access and then cached in static
    /// fields. All instances share them, so callers must not dispose or modify them.
    /// </summary>
    public static Brush VariablesBoxFill
    {
      get
      {
        if (_variablesBoxFillBrush != null) return _variablesBoxFillBrush;

        _variablesBoxFillBrush = new SolidBrush(Color.FromArgb(100, Color.MediumVioletRed));
        return _variablesBoxFillBrush;
      }
    }

    public static Pen VariablesBoxEdge
    {
      get
      {
        if (_variablesBoxEdgePen != null) return _variablesBoxEdgePen;

        _variablesBoxEdgePen = new Pen(Color.MediumVioletRed);
        return _variablesBoxEdgePen;
      }
    }

    /// <summary>
    /// Used when this component is selected. The custom end cap puts an arrowhead at the linked
    /// object's end of the wire.
    /// </summary>
    public static Pen VariablesWireThick
    {
      get
      {
        if (_variablesWireThickPen != null) return _variablesWireThickPen;

        _variablesWireThickPen = new Pen(Color.MediumVioletRed, 3.0f);
        _variablesWireThickPen.StartCap = LineCap.Round;
        _variablesWireThickPen.CustomEndCap = WireArrow();
        return _variablesWireThickPen;
      }
    }

    /// <summary>
    /// Used when this component is not selected. Its colour has alpha 40, so unselected links stay
    /// faint.
    /// </summary>
    public static Pen VariablesWireThin
    {
      get
      {
        if (_variablesWireThinPen != null) return _variablesWireThinPen;

        _variablesWireThinPen = new Pen(Color.FromArgb(40, Color.MediumVioletRed), 1.0f);
        _variablesWireThinPen.StartCap = LineCap.Round;
        _variablesWireThinPen.EndCap = LineCap.RoundAnchor;
        return _variablesWireThinPen;
      }
    }

    public static Brush ObjectiveBoxFill
    {
      get
      {
        if (_objectiveBoxFillBrush != null) return _objectiveBoxFillBrush;

        _objectiveBoxFillBrush = new SolidBrush(Color.FromArgb(100, Color.Green));
        return _objectiveBoxFillBrush;
      }
    }

    public static Pen ObjectiveBoxEdge
    {
      get
      {
        if (_objectiveBoxEdgePen != null) return _objectiveBoxEdgePen;

        _objectiveBoxEdgePen = new Pen(Color.Green);
        return _objectiveBoxEdgePen;
      }
    }

    public static Pen ObjectiveWireThick
    {
      get
      {
        if (_objectiveWireThickPen != null) return _objectiveWireThickPen;

        _objectiveWireThickPen = new Pen(Color.Green, 3.0f);
        _objectiveWireThickPen.StartCap = LineCap.Round;
        _objectiveWireThickPen.CustomEndCap = WireArrow();
        return _objectiveWireThickPen;
      }
    }

    public static Pen ObjectiveWireThin
    {
      get
      {
        if (_objectiveWireThinPen != null) return _objectiveWireThinPen;

        _objectiveWireThinPen = new Pen(Color.FromArgb(40, Color.Green), 2.0f);
        _objectiveWireThinPen.StartCap = LineCap.Round;
        _objectiveWireThinPen.EndCap = LineCap.RoundAnchor;
        return _objectiveWireThinPen;
      }
    }

    public static Brush SimulatorBoxFill
    {
      get
      {
        if (_simulatorBoxFillBrush != null) return _simulatorBoxFillBrush;

        _simulatorBoxFillBrush = new SolidBrush(Color.FromArgb(100, Color.White));
        return _simulatorBoxFillBrush;
      }
    }

    public static Pen SimulatorBoxEdge
    {
      get
      {
        if (_simulatorBoxEdgePen != null) return _simulatorBoxEdgePen;

        _simulatorBoxEdgePen = new Pen(Color.White);
        return _simulatorBoxEdgePen;
      }
    }

    public static Pen SimulatorWireThick
    {
      get
      {
        if (_simulatorWireThickPen != null) return _simulatorWireThickPen;

        _simulatorWireThickPen = new Pen(Color.White, 3.0f);
        _simulatorWireThickPen.StartCap = LineCap.Round;
        _simulatorWireThickPen.CustomEndCap = WireArrow();
        return _simulatorWireThickPen;
      }
    }

    public static Pen SimulatorWireThin
    {
      get
      {
        if (_simulatorWireThinPen != null) return _simulatorWireThinPen;

        _simulatorWireThinPen = new Pen(Color.FromArgb(40, Color.White), 2.0f);
        _simulatorWireThinPen.StartCap = LineCap.Round;
        _simulatorWireThinPen.EndCap = LineCap.RoundAnchor;
        return _simulatorWireThinPen;
      }
    }

    public static Brush OutputBoxFill
    {
      get
      {
        if (_outputBoxFillBrush != null) return _outputBoxFillBrush;

        _outputBoxFillBrush = new SolidBrush(Color.FromArgb(100, Color.Black));
        return _outputBoxFillBrush;
      }
    }

    public static Pen OutputBoxEdge
    {
      get
      {
        if (_outputBoxEdgePen != null) return _outputBoxEdgePen;

        _outputBoxEdgePen = new Pen(Color.Black);
        return _outputBoxEdgePen;
      }
    }

    /// <summary>
    /// Unlike the other thick pens, this one has no arrow cap.
    /// </summary>
    public static Pen OutputWireThick
    {
      get
      {
        if (_outputWireThickPen != null) return _outputWireThickPen;

        _outputWireThickPen = new Pen(Color.Black, 3.0f);
        _outputWireThickPen.StartCap = LineCap.Round;
        return _outputWireThickPen;
      }
    }

    public static Pen OutputWireThin
    {
      get
      {
        if (_outputWireThinPen != null) return _outputWireThinPen;

        _outputWireThinPen = new Pen(Color.FromArgb(40, Color.Black), 2.0f);
        _outputWireThinPen.StartCap = LineCap.Round;
        _outputWireThinPen.EndCap = LineCap.RoundAnchor;
        return _outputWireThinPen;
      }
    }

    /// <summary>
    /// Backing caches for the lazy static getters above. Each one stays null until its getter first
    /// runs.
    /// </summary>
    private static Pen _variablesWireThickPen;

    private static Pen _objectiveWireThickPen;

    private static Pen _simulatorWireThickPen;

    private static Pen _outputWireThickPen;

    private static Pen _variablesBoxEdgePen;

    private static Pen _objectiveBoxEdgePen;

    private static Pen _simulatorBoxEdgePen;

    private static Pen _outputBoxEdgePen;

    private static Pen _variablesWireThinPen;

    private static Pen _objectiveWireThinPen;

    private static Pen _simulatorWireThinPen;

    private static Pen _outputWireThinPen;

    private static Brush _variablesBoxFillBrush;

    private static Brush _objectiveBoxFillBrush;

    private static Brush _simulatorBoxFillBrush;

    private static Brush _outputBoxFillBrush;

    /// <summary>
    /// Draws one objective wire from the bottom grip. A Guid the lookup does not find is skipped
    /// silently.
    /// </summary>
    private void RenderObjectiveWire(Graphics g, GH_Document doc, Guid id, PointF grip, Pen edge)
    {
      IGH_DocumentObject docobj = doc.FindObject(id, false);
      if (docobj is null)
        return;
      Rectangle owner = GH_Convert.ToRectangle(docobj.Attributes.Bounds);
      // Selected refers to this component, not the target. While it is selected, the wire ends 5
      // units outside the target's bounds.
      if (Selected)
        owner.Inflate(5, 5);

      GraphicsPath path;
      // Floating parameters get a wire into their top centre. Everything else is entered from the
      // right-hand middle.
      if (docobj.Attributes is GH_FloatingParamAttributes)
        path = ObjectiveWirePathTop(grip, owner);
      else
        path = ObjectiveWirePath(grip, owner);

      g.DrawPath(edge, path);
    }

    /// <summary>
    /// A cubic Bezier that leaves the grip downward and enters the target's top centre from above.
    /// Both control points are offset by half the straight-line distance, with a floor of 5, so
    /// coincident points still give a valid curve.
    /// </summary>
    public static GraphicsPath ObjectiveWirePathTop(PointF anchor, RectangleF target)
    {
      PointF idealPt = new PointF(target.Left + target.Width / 2, target.Top);
      PointF c1, c2; // curve control points;
      float d = GH_GraphicsUtil.Distance(anchor, idealPt);

      if (d < 5)
        d = 5;

      c1 = new PointF(anchor.X, anchor.Y + d / 2);
      c2 = new PointF(idealPt.X, idealPt.Y - d / 2);

      GraphicsPath path = new GraphicsPath();
      path.AddBezier(anchor, c1, c2, idealPt);

      return path;
    }

    /// <summary>
    /// Like ObjectiveWirePathTop, but it ends at the middle of the target's right edge and
    /// approaches from the right. For example, a distance of 40 puts the control points 20 below
    /// the anchor and 20 right of the end.
    /// </summary>
    public static GraphicsPath ObjectiveWirePath(PointF anchor, RectangleF target)
    {
      PointF idealPt = new PointF(target.Right, target.Top + target.Height / 2);
      PointF c1, c2; // curve control points;
      float d = GH_GraphicsUtil.Distance(anchor, idealPt);

      if (d < 5)
        d = 5;

      c1 = new PointF(anchor.X, anchor.Y + d / 2);
      c2 = new PointF(idealPt.X + d / 2, idealPt.Y);

      GraphicsPath path = new GraphicsPath();
      path.AddBezier(anchor, c1, c2, idealPt);

      return path;
    }

    /// <summary>
    /// Draws one variable wire from the left grip to a top-level object. Guids that do not match a
    /// top-level object are skipped.
    /// </summary>
    private void RenderVariablesWire(Graphics graphics, GH_Document doc, Guid id, PointF grip, Pen edge)
    {
      IGH_DocumentObject docobj = doc.FindObject(id, true);
      if (docobj is null)
        return;
      Rectangle owner = GH_Convert.ToRectangle(docobj.Attributes.Bounds);
      if (Selected)
        owner.Inflate(5, 5);

      GraphicsPath path = VariablesWirePath(grip, owner);
      graphics.DrawPath(edge, path);
    }

    /// <summary>
    /// Ends at the point of the target box nearest the anchor. The first control point sits half
    /// the distance to the left of the anchor, and the last two points coincide. For example, an
    /// anchor at (100,50) with the nearest point at (20,50) gives d 80 and a pull point at (60,50),
    /// so the wire leaves the grip leftward.
    /// </summary>
    public static GraphicsPath VariablesWirePath(PointF anchor, RectangleF target)
    {
      PointF warped, ideal;

      ideal = GH_GraphicsUtil.BoxClosestPoint(anchor, target);
      float d = GH_GraphicsUtil.Distance(anchor, ideal);

      PointF c1, c2; // curve control points

      warped = new PointF(anchor.X - 0.5f * d, anchor.Y);
      c1 = anchor;
      c2 = warped;
      GraphicsPath path = new GraphicsPath();
      path.AddBezier(c1, c2, ideal, ideal);

      return path;
    }

    private void RenderSimulatorWire(Graphics graphics, GH_Document doc, Guid id, PointF grip, Pen edge)
    {
      // Simulator Guids name a parameter, or a top-level object added from the menu. The wire and
      // the remote box go to the parameter's parent object instead.
      IGH_DocumentObject docobj = doc.FindObject(id, false);
      if (docobj is null)
        return;
      // Get parent of parameter; a top-level object stands for itself
      docobj = docobj.Attributes.Parent?.DocObject ?? docobj;

      Rectangle owner = GH_Convert.ToRectangle(docobj.Attributes.Bounds);
      if (Selected)
        owner.Inflate(5, 5);

      GraphicsPath path = SimulatorWirePath(grip, owner);
      graphics.DrawPath(edge, path);
    }

    /// <summary>
    /// Leaves the grip leftward, then drops into the top centre of the target. Both pull points are
    /// offset by half the straight-line distance: left of the anchor, and above the end.
    /// </summary>
    public static GraphicsPath SimulatorWirePath(PointF anchor, RectangleF target)
    {
      PointF warped, ideal;

      ideal = new PointF((target.Left + target.Right) / 2, target.Top);
      float d = GH_GraphicsUtil.Distance(anchor, ideal);

      PointF c1, c2; // curve control points

      GraphicsPath path = new GraphicsPath();
      warped = new PointF(anchor.X - 0.5f * d, anchor.Y);
      c1 = anchor;
      c2 = warped;
      warped = new PointF(ideal.X, ideal.Y - 0.5f * d);
      path.AddBezier(c1, c2, warped, ideal);

      return path;
    }

    /// <summary>
    /// Draws a wire from the results grip to the left-hand middle of the target. Nothing in this
    /// class calls it.
    /// </summary>
    private void RenderOutputWire(Graphics g, GH_Document doc, Guid id, PointF grip, Pen edge)
    {
      IGH_DocumentObject docobj = doc.FindObject(id, false);
      if (docobj is null)
        return;
      Rectangle owner = GH_Convert.ToRectangle(docobj.Attributes.Bounds);
      if (Selected)
        owner.Inflate(5, 5);

      GraphicsPath path = OutputWirePath(grip, owner);
      g.DrawPath(edge, path);
    }

    /// <summary>
    /// A horizontal S-curve whose pull depends only on the vertical gap, with a floor of 5. For
    /// example, anchor Y 10 and target middle Y 30 give dY 20, so the controls sit 10 right of the
    /// anchor and 10 left of the end.
    /// </summary>
    public static GraphicsPath OutputWirePath(PointF anchor, RectangleF target)
    {
      PointF idealPt = new PointF(target.X, (target.Top + target.Bottom) / 2);
      float dY = Math.Abs(anchor.Y - idealPt.Y);

      if (dY < 5)
        dY = 5;

      GraphicsPath path = new GraphicsPath();
      path.AddBezier(
        anchor,
        new PointF(anchor.X + dY / 2, anchor.Y),
        new PointF(idealPt.X - dY / 2, idealPt.Y),
        idealPt);

      return path;
    }

    /// <summary>
    /// Keeps the standard parameter layout but feeds it the fixed-size rectangle at Pivot instead
    /// of a size derived from content.
    /// </summary>
    protected override void Layout()
    {
      this.m_innerBounds = this.innerBounds;
      GH_ComponentAttributes.LayoutInputParams(this.Owner, this.m_innerBounds);
      GH_ComponentAttributes.LayoutOutputParams(this.Owner, this.m_innerBounds);
      this.Bounds = GH_ComponentAttributes.LayoutBounds(this.Owner, this.m_innerBounds);
    }

    /// <summary>
    /// Grows Bounds to enclose every input and output parameter, plus a 2-unit margin.
    /// </summary>
    protected void LayoutExtents()
    {
      foreach (IGH_Param param in this.Owner.Params.Input)
        this.Bounds = RectangleF.Union(this.Bounds, param.Attributes.Bounds);

      foreach (IGH_Param param in this.Owner.Params.Output)
        this.Bounds = RectangleF.Union(this.Bounds, param.Attributes.Bounds);

      RectangleF bounds = this.Bounds;
      bounds.Inflate(2f, 2f);
      this.Bounds = bounds;
    }

    /// <summary>
    /// A cached capsule that ExpireLayout disposes. Render builds and disposes its own capsule each
    /// time.
    /// </summary>
    private GH_Capsule m_capsule;

    private SizeF m_Size;

    /// <summary>
    /// Calls the base method first, then drops the cached capsule if there is one.
    /// </summary>
    public override void ExpireLayout()
    {
      base.ExpireLayout();
      if (this.m_capsule == null)
        return;
      this.m_capsule.Dispose();
      this.m_capsule = null;
    }

    /// <summary>
    /// Builds a new arrowhead cap on every call. The cached pens hold the result, so it is built
    /// once per pen.
    /// </summary>
    public static CustomLineCap WireArrow()
    {
      float arrow_scale = 2.0f;

      // arrow shape
      GraphicsPath path = new GraphicsPath();
      // A V shape opening backwards from the line end at the origin, with arms 2 units long on
      // each axis.
      PointF[] arrow_points = new PointF[] {
        new PointF(-1.0f * arrow_scale, -1.0f * arrow_scale),
        new PointF(0, 0),
        new PointF(+1.0f * arrow_scale, -1.0f * arrow_scale) };
      path.AddLines(arrow_points);

      // The path is used as the stroke path with no fill. SetStrokeCaps flattens the arrow's own
      // stroke ends, and the cap has its own copy of the path, which is why the path can be
      // disposed.
      var custom_cap = new CustomLineCap(null, path, LineCap.ArrowAnchor);
      custom_cap.SetStrokeCaps(LineCap.Flat, LineCap.Flat);
      path.Dispose();
      return custom_cap;
    }

    /// <summary>
    /// Which hover region IsTooltipRegion matched last.
    /// </summary>
    private enum OpossumTooltipMode
    {
      None,

      InputVariables,

      OpossumComponent,

      Objective,

      Output,

      Simulator
    }

    /// <summary>
    /// Splits drawing across canvas channels. Highlight boxes go on the Groups channel so they lie
    /// beneath objects, link wires go on Wires, and the capsule and labels go on Objects. Overlay
    /// is suppressed, and every other channel falls through to the base renderer.
    /// </summary>
    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
        switch (channel)
        {
            // Remote boxes are shown only while this component is selected.
            case GH_CanvasChannel.Groups:
                {
                    if (this.Selected)
                    {
                        this.RenderRemoteBoxes(graphics);
                    }
                    break;
                }
            case GH_CanvasChannel.Wires:
                {
                    this.RenderWires(graphics);
                    if (this.IsVopossum)
                    {
                        // In the Vopossum variant, the first output parameter's wires are drawn
                        // here, because the Objects channel does not render the parameters
                        // themselves.
                        this.Owner.Params.Output[0].Attributes.RenderToCanvas(canvas, channel);
                    }
                    break;
                }
            case GH_CanvasChannel.Objects:
                {
                    GH_Capsule capsule = GH_Capsule.CreateCapsule(this.Bounds, GH_Palette.Blue, 3, 6);
                    // Gives the right side a jagged edge when there is no results column, that is,
                    // in the non-Vopossum variant.
                    capsule.SetJaggedEdges(false, !this.IsVopossum);
                    capsule.Font = GH_FontServer.Large;
                    capsule.TextOrientation = GH_Orientation.horizontal_center;
                    // The variables grip takes only a Y, which places it on the left edge. The
                    // objective grip gets an explicit X and Y at the bottom edge.
                    capsule.AddInputGrip(this.VariablesGrip.Y);
                    capsule.AddInputGrip(this.ObjectiveGrip.X, this.ObjectiveGrip.Y);
                    if (this.IsVopossum)
                    {
                        capsule.AddInputGrip(this.SimulatorGrip.Y);
                        capsule.AddOutputGrip(this.Owner.Params.First().Attributes.OutputGrip.Y);
                    }
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    canvas.SetSmartTextRenderingHint();
                    capsule.Render(graphics, this.Selected, false, false);
                    StringFormat nearCenter = GH_TextRenderingConstants.NearCenter;
                    StringFormat farCenter = GH_TextRenderingConstants.FarCenter;
                    GH_PaletteStyle style = GH_CapsuleRenderEngine.GetImpliedStyle(GH_Palette.Blue, this.Selected, this.Owner.Locked, this.Owner.Hidden);
                    if (this.Owner.Message != null)
                        capsule.RenderEngine.RenderMessage(graphics, this.Owner.Message, style);
                    capsule.Render(graphics, style);
                    RectangleF destinationRect = new RectangleF();
                    // A 32-by-32 icon placed just right of the label column and centred vertically
                    // in Bounds.
                    destinationRect.X = this.Bounds.Left + this.VariablesBox.Width + 5f;
                    destinationRect.Y = this.Bounds.Top + this.Bounds.Height / 2f - 16f;
                    destinationRect.Height = 32f;
                    destinationRect.Width = 32f;
                    capsule.RenderEngine.RenderIcon(graphics, Resources.opossumNewest_32x32_logo, destinationRect, 0, 0);
                    graphics.DrawString("Objective(s)", GH_FontServer.Standard, Brushes.Black, this.ObjectiveBox, nearCenter);
                    graphics.DrawString("Variables", GH_FontServer.Standard, Brushes.Black, this.VariablesBox, nearCenter);
                    if (this.IsVopossum)
                    {
                        graphics.DrawString("Simulator", GH_FontServer.Standard, Brushes.Black, this.SimulatorBox, nearCenter);
                        graphics.DrawString("Results", GH_FontServer.Standard, Brushes.Black, this.OutputDataBox, farCenter);
                    }
                    // The obsolete overlay appears only when the owner is obsolete, the global tag
                    // setting is on, and the canvas is in control mode.
                    if (this.Owner.Obsolete && CentralSettings.CanvasObsoleteTags && canvas.DrawingMode == GH_CanvasMode.Control)
                        GH_GraphicsUtil.RenderObjectOverlay(graphics, this.Owner, this.Bounds);
                    // Disposed here because a new capsule is built on every paint of this channel.
                    capsule.Dispose();
                    break;
                }
            case GH_CanvasChannel.Overlay:
                break;
            default:
                base.Render(canvas, graphics, channel);
                break;
        }
    }

    /// <summary>
    /// Outlines every linked object, objectives first, then variables, then simulators in the
    /// Vopossum variant only. If the owner has no document, nothing is drawn.
    /// </summary>
    private void RenderRemoteBoxes(Graphics graphics)
    {
      GH_Document doc = Owner.OnPingDocument();
      if (doc is null)
        return;
      foreach (Guid guid in optimizationOwner.ObjectiveGuids)
        RenderRemoteBox(graphics, doc, guid, ObjectiveBoxFill, ObjectiveBoxEdge);
      foreach (Guid guid in optimizationOwner.VariableGuids)
        RenderRemoteBox(graphics, doc, guid, VariablesBoxFill, VariablesBoxEdge);
      if (!IsVopossum)
        return;
      foreach (Guid guid in optimizationOwner.SimulatorGuids)
        RenderSimulatorRemoteBox(graphics, doc, guid, SimulatorBoxFill, SimulatorBoxEdge);
    }

    /// <summary>
    /// Fills and frames a top-level object's bounds, grown by 3 units on each side. Missing Guids
    /// are skipped.
    /// </summary>
    private void RenderRemoteBox(Graphics graphics, GH_Document doc, Guid id, Brush fill, Pen edge)
    {
      IGH_DocumentObject docobj = doc.FindObject(id, true);
      if (docobj is null)
        return;

      Rectangle target = GH_Convert.ToRectangle(docobj.Attributes.Bounds);
      target.Inflate(3, 3);

      graphics.FillRectangle(fill, target);
      graphics.DrawRectangle(edge, target);
    }

    /// <summary>
    /// Unlike RenderRemoteBox, it looks up nested parameters too and then highlights the component
    /// that owns the parameter.
    /// </summary>
    private void RenderSimulatorRemoteBox(Graphics graphics, GH_Document doc, Guid id, Brush fill, Pen edge)
    {
      IGH_DocumentObject docobj = doc.FindObject(id, false);
      if (docobj is null)
        return;

      // Get parent of parameter; a top-level object stands for itself
      docobj = docobj.Attributes.Parent?.DocObject ?? docobj;

      Rectangle target = GH_Convert.ToRectangle(docobj.Attributes.Bounds);
      target.Inflate(3, 3);

      graphics.FillRectangle(fill, target);
      graphics.DrawRectangle(edge, target);
    }

    /// <summary>
    /// Chooses the thick arrowed pens while this component is selected and the faint thin ones
    /// otherwise. Simulator wires are drawn only in the Vopossum variant.
    /// </summary>
    private void RenderWires(Graphics graphics)
    {
      GH_Document doc = Owner.OnPingDocument();
      if (doc is null)
        return;
      foreach (Guid id in optimizationOwner.ObjectiveGuids)
        RenderObjectiveWire(graphics, doc, id, ObjectiveGrip, Selected ? ObjectiveWireThick : ObjectiveWireThin);
      foreach (Guid id in optimizationOwner.VariableGuids)
        RenderVariablesWire(graphics, doc, id, VariablesGrip, Selected ? VariablesWireThick : VariablesWireThin);
      if (!IsVopossum)
        return;
      foreach (Guid id in optimizationOwner.SimulatorGuids)
        RenderSimulatorWire(graphics, doc, id, SimulatorGrip, Selected ? SimulatorWireThick : SimulatorWireThin);
    }

    /// <summary>
    /// Besides the capsule, a disc of radius 12 around each input grip counts as part of the
    /// object. Because the grips sit on the edges, this lets a click just outside the capsule still
    /// pick it.
    /// </summary>
    public override bool IsPickRegion(PointF point)
    {
      if (Bounds.Contains(point))
      {
        return true;
      }
      if (IsParamRegion(point))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Tests the variables, objective and, in the Vopossum variant, simulator grips within 12
    /// units. The results grip is not included.
    /// </summary>
    public bool IsParamRegion(PointF point)
    {
      List<PointF> parampoint;
      parampoint = new List<PointF>() { VariablesGrip, ObjectiveGrip, };
      if (IsVopossum)
      {
        // Placed second only to keep the grips in top-to-bottom order. The result is the same in
        // any order.
        parampoint.Insert(1, SimulatorGrip);
      }

      foreach (PointF pt in parampoint)
      {
        if (GH_GraphicsUtil.Distance(point, pt) <= 12)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// On a double-click, it reads the stored email and key from the user settings and opens the
    /// optimization window if the key check passes. Otherwise it opens the license window. The
    /// click always counts as handled.
    /// </summary>
    public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      // From here on, number and date formatting on this UI thread uses the invariant culture.
      if (Thread.CurrentThread.CurrentCulture.Name != CultureInfo.InvariantCulture.Name)
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

      // Double click - open dialog window
      string userEmail = Properties.Settings.Default.user_email;
      // A blank email or key skips KeyEncryption.CheckKey entirely and goes straight to the
      // license window.
      string userKey = Properties.Settings.Default.user_key;

      /* Very light license validation: do not check validity if email or key are null or whitespaces, user will be asked for a [valid] license key anyway */
      if (string.IsNullOrWhiteSpace(userEmail) || string.IsNullOrWhiteSpace(userKey))
        optimizationOwner.ShowLicenseWindow();
      else if (KeyEncryption.CheckKey(userEmail, userKey))
        optimizationOwner.ShowOptimizationWindow();
      else
        optimizationOwner.ShowLicenseWindow();

      return GH_ObjectResponse.Handled;
    }

    /// <summary>
    /// The default radius of 12 matches the distance used by IsParamRegion.
    /// </summary>
    private static bool IsGripWithinReach(PointF grip, PointF cursor, double radius = 12)
    {
      return GH_GraphicsUtil.Distance(cursor, grip) <= radius;
    }

    /// <summary>
    /// A left press near an input grip starts a linker interaction bound to the owner. A right
    /// press inside a label box opens that box's menu. Anything else goes to the base class.
    /// </summary>
    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      // Create and start link value interaction
      if (e.Button == MouseButtons.Left)
      {
        // The grips are tested in a fixed order, so the variables grip wins any overlap. For
        // example, with Bounds 70 tall, the variables and simulator grips are about 23.3 apart,
        // less than two radii of 12, so a press between them starts a variables link.
        if (IsGripWithinReach(VariablesGrip, e.CanvasLocation))
        {
          sender.ActiveInteraction = new VariablesLinker(sender, e, optimizationOwner);
          return GH_ObjectResponse.Handled;
        }
        if (IsGripWithinReach(ObjectiveGrip, e.CanvasLocation))
        {
          sender.ActiveInteraction = new ObjectiveLinker(sender, e, optimizationOwner);
          return GH_ObjectResponse.Handled;
        }
        // The simulator grip is ignored unless the component is in the Vopossum variant.
        if (IsGripWithinReach(SimulatorGrip, e.CanvasLocation) && IsVopossum)
        {
          sender.ActiveInteraction = new SimulatorLinker(sender, e, optimizationOwner);
          return GH_ObjectResponse.Handled;
        }
        // Swallows the press so the base class does not start a drag from the results grip.
        if (IsGripWithinReach(OutputDataGrip, e.CanvasLocation) && IsVopossum)
        {
          // N.B. No output terminals currently through which to draw a vector
          return GH_ObjectResponse.Handled;
        }
      }

      // Open link menus
      if (e.Button == MouseButtons.Right)
      {
        // The hit test uses canvas coordinates, but the menu opens at the control location because
        // ToolStripDropDown.Show takes a point relative to the canvas control.
        if (VariablesBox.Contains(e.CanvasLocation))
        {
          ShowVariablesMenu(e.ControlLocation);
          return GH_ObjectResponse.Handled;
        }
        if (ObjectiveBox.Contains(e.CanvasLocation))
        {
          ShowObjectivesMenu(e.ControlLocation);
          return GH_ObjectResponse.Handled;
        }
        if (SimulatorBox.Contains(e.CanvasLocation))
        {
          ShowSimulatorsMenu(e.ControlLocation);
          return GH_ObjectResponse.Handled;
        }
      }

      // Covers other buttons and presses outside every grip and box, such as selecting or dragging
      // the component.
      return base.RespondToMouseDown(sender, e);
    }

    /// <summary>
    /// While a link menu is open, right-button releases are consumed here instead of reaching the
    /// base class.
    /// </summary>
    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      // Open a menu with right mouse button - any excessive mouse up events must be eliminated
      if (_dropDownMenuShown && e.Button == MouseButtons.Right)
        return GH_ObjectResponse.Handled;

      return base.RespondToMouseUp(sender, e);
    }

    /// <summary>
    /// Over a grip, the cursor shows what a drag would do and the move is consumed. Elsewhere, the
    /// base class handles it.
    /// </summary>
    public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      // Set the correct cursor when over a link target
      if (IsParamRegion(e.CanvasLocation))
      {
        // Matches the exact modifier set. Any combination that includes Alt falls to the default
        // new-wire cursor.
        switch (Control.ModifierKeys)
        {
          case Keys.Control:
            Instances.CursorServer.AttachCursor(sender, "GH_RemoveWire");
            break;
          case Keys.Shift:
            Instances.CursorServer.AttachCursor(sender, "GH_AddWire");
            break;
          case Keys.Control | Keys.Shift:
            Instances.CursorServer.AttachCursor(sender, "GH_Rewire");
            break;
          default:
            Instances.CursorServer.AttachCursor(sender, "GH_NewWire");
            break;
        }
        return GH_ObjectResponse.Handled;
      }

      return base.RespondToMouseMove(sender, e);
    }

    /// <summary>
    /// Records which region matched so SetupTooltip can fill in the text. The order matters where
    /// regions overlap: the label boxes are tested before OpossumBox. The simulator and results
    /// boxes count only in the Vopossum variant.
    /// </summary>
    public override bool IsTooltipRegion(PointF point)
    {
      // Is cursor within the vairables region?
      if (VariablesBox.Contains(point))
      {
        _opossumTooltipMode = OpossumTooltipMode.InputVariables;
        return true;
      }

      // Is cursor within the simulator region?
      if (SimulatorBox.Contains(point) && IsVopossum)
      {
        _opossumTooltipMode = OpossumTooltipMode.Simulator;
        return true;
      }

      // Is cursor within the objectives region?
      if (ObjectiveBox.Contains(point))
      {
        _opossumTooltipMode = OpossumTooltipMode.Objective;
        return true;
      }

      // Is cursor within output extraction region?
      if (OutputDataBox.Contains(point) && IsVopossum)
      {
        _opossumTooltipMode = OpossumTooltipMode.Output;
        return true;
      }

      // Is cursor within the bounds outlining the entire component?
      if (OpossumBox.Contains(point))
      {
        _opossumTooltipMode = OpossumTooltipMode.OpossumComponent;
        return true;
      }

      // With no custom region matched, the mode is cleared and the base class decides.
      // SetupTooltip then leaves the event arguments untouched.
      _opossumTooltipMode = OpossumTooltipMode.None;
      return base.IsTooltipRegion(point);
    }

    /// <summary>
    /// Fills the tooltip from resources according to the mode left by the last IsTooltipRegion
    /// call. The None mode adds nothing and does not call the base class.
    /// </summary>
    public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
    {
      switch (_opossumTooltipMode)
      {
        case OpossumTooltipMode.None:
          {
            break;
          }

        case OpossumTooltipMode.InputVariables:
          {
            e.Title = Resources.OpossumAttribs_TooltipVariableTitle;
            e.Text = Resources.OpossumAttribs_TooltipVariableHelptext;
            e.Description = Resources.OpossumAttribs_TooltipVariableLongHelptext;
            break;
          }

        case OpossumTooltipMode.Simulator:
          {
            e.Title = Resources.OpossumAttribs_TooltipSimulatorTitle;
            e.Text = Resources.OpossumAttribs_TooltipSimulatorHelptext;
            e.Description = Resources.OpossumAttribs_TooltipSimulatorLongHelptext;
            break;
          }

        case OpossumTooltipMode.Objective:
          {
            e.Title = Resources.OpossumAttribs_TooltipObjectiveTitle;
            e.Text = Resources.OpossumAttribs_TooltipObjectiveHelptext;
            e.Description = Resources.OpossumAttribs_TooltipObjectiveLongHelptext;
            break;
          }

        case OpossumTooltipMode.Output:
          {
            e.Title = Resources.OpossumAttribs_TooltipOutputTitle;
            e.Text = Resources.OpossumAttribs_TooltipOutputHelptext;
            e.Description = Resources.OpossumAttribs_TooltipOutputLongHelptext;
            break;
          }

        // Only the main component tooltip sets an icon, and it clears the long description.
        case OpossumTooltipMode.OpossumComponent:
          {
            e.Icon = Resources.opossumNewest_24x24_logo;
            e.Title = Resources.OpossumAttribs_TooltipOpossumTitle;
            e.Text = Resources.OpossumAttribs_TooltipOpossumHelptext;
            e.Description = string.Empty;
            break;
          }
      }
    }

    /// <summary>
    /// Each right-click builds a new menu object. Menus keep no state between openings except
    /// through this class's fields.
    /// </summary>
    private void ShowSimulatorsMenu(Point pt)
    {
      SimulatorsMenu menu = new SimulatorsMenu(this);
      menu.Show(pt);
    }

    private void ShowObjectivesMenu(Point pt)
    {
      ObjectivesMenu menu = new ObjectivesMenu(this);
      menu.Show(pt);
    }

    private void ShowVariablesMenu(Point pt)
    {
      VariablesMenu menu = new VariablesMenu(this);
      menu.Show(pt);
    }
  }
}

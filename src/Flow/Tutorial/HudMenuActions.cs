/*
 * Fires On Open and On Close when the HudMenu input raises OnOpen or OnClose. The menu input is
 * read at graph start to subscribe and again at graph stop to unsubscribe. The same menu must
 * therefore be supplied both times for the handlers to detach.
 */
using Assets.Scripts.UGUI.PlayerHUD;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;


namespace Assets.Scripts.Flow.Tutorial
{
  [Category("Tutorial")]
  public class HudMenuActions : EventNode
  {
    private ValueInput<HudMenu> menu;
    private FlowOutput onOpen;
    private FlowOutput onClose;

    protected override void RegisterPorts()
    {
      menu = AddValueInput<HudMenu>("Hud Menu");
      onOpen = AddFlowOutput("On Open");
      onClose = AddFlowOutput("On Close");
    }

    public override void OnGraphStarted()
    {
      menu.value.OnOpen += CallOnOpen;
      menu.value.OnClose += CallOnClose;
    }

    public override void OnGraphStoped()
    {
      menu.value.OnOpen -= CallOnOpen;
      menu.value.OnClose -= CallOnClose;
    }

    private void CallOnClose()
    {
      onClose.Call(new FlowCanvas.Flow());
    }

    private void CallOnOpen()
    {
      onOpen.Call(new FlowCanvas.Flow());
    }
  }
}

/*
 * ActionsGroup lets one action run several others: it holds its children as XAML content and runs
 * them in order with the same context. URLReportingAction gives derived actions a URL property.
 */
using System.Windows.Markup;
using WelteRio.Player.Platform;

namespace WelteRio.Player.Model.Configuration
{

    [ContentProperty("Children")]
    public class ActionsGroup : Action
    {

        public ActionsGroup()
        {
            Children = new XamlCollection<Action>();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public XamlCollection<Action> Children { get; private set; }

        internal override bool Init()
        {
            return true;
        }

        internal override void Execute(ActionContext context)
        {
            // Children share one context, so a later child can overwrite the Result set by an
            // earlier one.
            foreach (var child in Children)
            {
                child.Execute(context);
            }
        }
    }

    public abstract class URLReportingAction : Action
    {
        public string URL { get; set; }

        internal override bool Init()
        {
            return true;
        }
    }
}

using System;
using System.Collections.Generic;

using KernelInterfaces.Techno;

using UIMessagesLibrary.UISpecificMessages;

using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

using ATV61Sketchview.Model;

namespace ATV61Sketchview
{
    /// <summary>
    /// The panel's start: the host creates it with its kernel and the panel id. It owns the
    /// BusinessModel, keeps the links between link ids and drive attributes, and hands every
    /// event for the HMI on through HMIEventOccured.
    /// </summary>
    public class BusinessPresenter
    {
        private readonly Dictionary<string, KeyValuePair<IAttribute, AttributeValueChangedEventHandler>> links =
            new Dictionary<string, KeyValuePair<IAttribute, AttributeValueChangedEventHandler>>();

        public BusinessPresenter(IKernel kernel, string panelId)
        {
            Kernel = kernel;
            PanelId = panelId;
            BusinessModel = new BusinessModel(this);
        }

        public event EventHandler<EventInfo> HMIEventOccured;

        public IKernel Kernel { get; private set; }

        public string PanelId { get; private set; }

        public BusinessModel BusinessModel { get; private set; }

        public void NotifyHMIEventOccured(EventInfo eventInfo)
        {
            EventHandler<EventInfo> handler = HMIEventOccured;
            if (null != handler)
            {
                handler(this, eventInfo);
            }
        }

        /// <summary>
        /// attributePath is the parameters manager element id, a '|', then the attribute path in
        /// that manager. Each change of the attribute is notified to the BusinessModel under
        /// linkId.
        /// </summary>
        public void RegisterLink(string linkId, string attributePath)
        {
            int separator = attributePath.IndexOf('|');
            ParametersManagerBrick parametersManager =
                Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(attributePath.Substring(0, separator));
            IAttribute attribute = parametersManager.parameterManagerPort.GetAttribute(attributePath.Substring(separator + 1));

            AttributeValueChangedEventHandler handler = delegate(object sender, IAttribute changedAttribute)
            {
                BusinessModel.OnNotificationLinkedDataHasChanged(linkId, changedAttribute.Value);
            };

            attribute.ValueChanged += handler;
            links.Add(linkId, new KeyValuePair<IAttribute, AttributeValueChangedEventHandler>(attribute, handler));
        }

        public void UnRegisterLink(string linkId)
        {
            KeyValuePair<IAttribute, AttributeValueChangedEventHandler> link;
            if (links.TryGetValue(linkId, out link))
            {
                link.Key.ValueChanged -= link.Value;
                links.Remove(linkId);
            }
        }
    }
}

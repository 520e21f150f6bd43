/*
 * Collects view and click-handler pairs and attaches or detaches them as a group through a fluent
 * API. Add, Remove and Update change the list. Bind subscribes each stored handler to its view's
 * Click event and Unbind removes them, so Add alone attaches nothing. Dispose unbinds the handlers
 * and empties the list.
 */
using Android.Views;
using CommonServiceLocator;
using Serilog;
using System;
using System.Collections.Generic;

namespace CardsAndroid.PropertyModels
{
    public class ViewClickHandlerBuilder : IDisposable
    {
        private readonly List<ViewClickHandler> _viewHandlers = new List<ViewClickHandler>();
        private protected readonly ILogger _logger = ServiceLocator.Current.GetInstance<ILogger>();

        public ViewClickHandlerBuilder Add(View view, EventHandler eventHandler)
        {
            _viewHandlers.Add(new ViewClickHandler(view, eventHandler));
            return this;
        }

        public ViewClickHandlerBuilder Remove(View view)
        {
            // Matches by the view itself; a view with no pair leaves the list as it is.
            var removeClickHandler = _viewHandlers.Find(x => x.ClickableView == view);
            // Only the first matching pair is unbound and removed.
            removeClickHandler?.Unbind();
            _viewHandlers.Remove(removeClickHandler);
            return this;
        }

        /// <summary>
        /// The new pair stays unbound until Bind runs.
        /// </summary>
        public ViewClickHandlerBuilder Update(View view, EventHandler eventHandler)
        {
            Remove(view);
            return Add(view, eventHandler);
        }

        /// <summary>
        /// Each call adds another subscription, so calling Bind twice without Unbind makes one
        /// click run the handler twice. A pair that fails is logged and the loop goes on.
        /// </summary>
        public ViewClickHandlerBuilder Bind()
        {
            foreach (var viewHandler in _viewHandlers)
            {
                try
                {
                    viewHandler.Bind();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Ошибка при привязке ViewHandlers");
                }
            }

            return this;
        }

        public ViewClickHandlerBuilder Unbind()
        {
            foreach (var viewHandler in _viewHandlers)
            {
                try
                {
                    viewHandler.Unbind();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Ошибка при отвязке ViewHandlers");
                }
            }

            return this;
        }

        public void Dispose()
        {
            Unbind();
            _viewHandlers.Clear();
        }
    }

    /// <summary>
    /// Holds one view and its handler. Bind and Unbind add and remove the handler on the view's
    /// Click event.
    /// </summary>
    public class ViewClickHandler
    {
        public View ClickableView { get; set; }
        public EventHandler ClickHandler { get; set; }

        public ViewClickHandler(View view, EventHandler eventHandler)
        {
            ClickableView = view;
            ClickHandler = eventHandler;
        }

        internal void Bind()
        {
            ClickableView.Click += ClickHandler;
        }

        internal void Unbind()
        {
            ClickableView.Click -= ClickHandler;
        }
    }
}

// Stand-in for ToastNotifications.Notifier: shows toasts in a borderless window stacked at the
// position its provider gives, and takes each away when the lifetime supervisor closes it.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;

namespace ToastNotifications
{
    public class Notifier : IDisposable
    {
        private readonly NotifierConfiguration _configuration;
        private readonly Dispatcher _dispatcher;
        private Window _window;
        private StackPanel _stack;
        private int _lastId;

        public Notifier(Action<NotifierConfiguration> configureAction)
        {
            _configuration = new NotifierConfiguration();
            configureAction?.Invoke(_configuration);
            if (_configuration.LifetimeSupervisor == null)
                throw new ArgumentException("The notifier needs a lifetime supervisor.", nameof(configureAction));
            _dispatcher = _configuration.Dispatcher ?? Dispatcher.CurrentDispatcher;
            _configuration.LifetimeSupervisor.ShowNotificationRequested += (s, e) => _dispatcher.BeginInvoke(new Action(() => Show(e.Notification)));
            _configuration.LifetimeSupervisor.CloseNotificationRequested += (s, e) => _dispatcher.BeginInvoke(new Action(() => Hide(e.Notification)));
        }

        /// <summary>Creates the toast and hands it to the lifetime supervisor, which shows it.</summary>
        public void Notify<TMessage>(Func<INotification> createNotification) where TMessage : INotification
        {
            var notification = createNotification();
            notification.Id = ++_lastId;
            notification.Bind(n => _configuration.LifetimeSupervisor.CloseNotification(n));
            _configuration.LifetimeSupervisor.PushNotification(notification);
        }

        private void Show(INotification notification)
        {
            if (_window == null)
            {
                _stack = new StackPanel();
                _window = new Window
                {
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = Brushes.Transparent,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    SizeToContent = SizeToContent.Height,
                    Width = _configuration.DisplayOptions.Width,
                    Topmost = _configuration.DisplayOptions.TopMost,
                    Content = _stack,
                    Owner = _configuration.PositionProvider?.ParentWindow
                };
                _window.SizeChanged += (s, e) => Place();
            }
            _stack.Children.Add(notification.DisplayPart);
            if (!_window.IsVisible)
                _window.Show();
            Place();
        }

        private void Hide(INotification notification)
        {
            if (_stack == null)
                return;
            _stack.Children.Remove(notification.DisplayPart);
            if (_stack.Children.Count == 0)
                _window.Hide();
        }

        private void Place()
        {
            if (_configuration.PositionProvider == null || _window == null)
                return;
            var point = _configuration.PositionProvider.GetPosition(_window.ActualWidth, _window.ActualHeight);
            _window.Left = point.X;
            _window.Top = point.Y;
        }

        public void Dispose()
        {
            _configuration.LifetimeSupervisor?.Dispose();
            _window?.Close();
            _window = null;
        }
    }
}

/*
 * Shows a borderless-drag splash window whose progress bar is animated from 0 to 100 over three
 * seconds while a text label shows the percentage. When the animation completes, the main window
 * is opened and this window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ValleBex
{
    public partial class LoadingWindow : Window
    {
        public LoadingWindow()
        {
            InitializeComponent();
            StartLoadingAnimation();
        }

        private void StartLoadingAnimation()
        {
            // Создаем анимацию заполнения прогресс бара
            var animation = new DoubleAnimation
            {
                From = 0,
                To = 100,
                Duration = TimeSpan.FromSeconds(3)
            };

            // Добавляем обработчик для открытия главного окна
            animation.Completed += (s, e) => OpenMainWindow();

            // Создаем storyboard для анимации
            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            // The animation drives LoadingBar's Value property, so the bar's range is assumed to
            // cover 0 to 100.
            Storyboard.SetTarget(animation, LoadingBar);
            Storyboard.SetTargetProperty(animation, new PropertyPath("Value"));

            // Обновляем процент загрузки
            storyboard.CurrentTimeInvalidated += (s, e) =>
            {
                if (s is Clock clock && clock.CurrentProgress.HasValue)
                {
                    // CurrentProgress runs from 0 to 1, so 0.5 becomes 50. The cast truncates, so
                    // 0.999 shows 99%.
                    int percent = (int)(clock.CurrentProgress.Value * 100);
                    LoadingPercent.Text = $"{percent}%";
                }
            };

            storyboard.Begin(this);
        }

        private void OpenMainWindow()
        {
            // Создаем и показываем главное окно
            MainWindow mainWindow = new MainWindow();
            // The main window is shown before the splash closes.
            mainWindow.Show();
            
            // Закрываем окно загрузки
            this.Close();
        }

        private void Rectangle_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove is only called for the left button, because it expects that button to be
            // held down.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                this.DragMove();
        }

        private void LoadingBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
    }
}

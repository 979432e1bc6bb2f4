/*
 * Hosts the two kernel generators as tabs. On a button click it shows the selected generator's
 * HLSL and copies it to the clipboard.
 */
using System.Windows;
using System.Windows.Controls;

namespace FilterKernelGenerator
{
    public partial class MainWindow : Window
    {
        GaussKernel gauss = new GaussKernel();
        PoissonKernel poisson = new PoissonKernel();

        public MainWindow()
        {
            InitializeComponent();         
            
            TabItem tab = new TabItem();
            tab.Header = "Gauss";
            tab.Content = gauss.Dialog;
            filterTabs.Items.Add(tab);

            tab = new TabItem();
            tab.Header = "Poisson Disc";
            tab.Content = poisson.Dialog;
            filterTabs.Items.Add(tab);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {            
            // Index 0 is Gauss and index 1 is Poisson, the order in which the constructor adds
            // them. Any other index leaves the old text, which is still copied.
            switch(filterTabs.SelectedIndex)
            {
                case 0:
                    HLSL.Text = gauss.getHLSL();
                    break;
                case 1:
                    HLSL.Text = poisson.getHLSL();
                    break;
            }                        
            Clipboard.SetText(HLSL.Text);
        }
    };
}

using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using Sysanix.Controls;

namespace Sysanix.Views
{
	public partial class ChargingActivity : ContentPage
	{		

		ObservableCollection<Transaction> transactions = new ObservableCollection<Transaction>();


		private int NumTransactions = 0;
		private int DaysBack = 30;

		private FlexLayout flexcontainer;
		private StackLayout pageheader;
		private Label pagetitle;
		private FlexLayout summary;
		private Label summarykwh;
		private Label summaryhours;
		private Label summaryamount;
		private ActivityIndicator ai;
		private Label historyerror;
		private CollectionView history;
		private BoxView listfooter;
		private FloatingNav floatingnav;

		public ChargingActivity ()
		{			

			InitializeComponent ();

		
			history.ItemsSource = transactions;
	

			DaysBack = 30;
			

		}

		
		protected override async void OnAppearing()
		{			
			transactions.Clear();
			await LoadTransactions();
		}



		private void TransactionSelected(object sender, EventArgs e)
		{


			var frame = (Frame)sender;
			var dataitem = (Transaction)frame.BindingContext;
			
			DetailPage DetailPage = new DetailPage(); // XAML page
			
			DetailPage.ClearDetail();
			DetailPage.selectedTransaction = dataitem;
			
			Shell.Current.Navigation.PushAsync(DetailPage, true);

		}

		async Task LoadTransactions()
		{
	
			Position myLocation = new Position(Constant.Latitude, Constant.Longitude);
			
			HttpClient client = new HttpClient();
			client.MaxResponseContentBufferSize = 256000;
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

			var response = await client.GetAsync($"{Constant.webaddr}/mobileTransactions/{DaysBack}?principalChargerId={Constant.ChargerId}&top=0&dlong={myLocation.Longitude}&dlat={myLocation.Latitude}");
			var content = await response.Content.ReadAsStringAsync();
			TransactionTable<Transaction> transactionTable = JsonConvert.DeserializeObject<TransactionTable<Transaction>>(content);


			ai.IsRunning = false;
			ai.IsVisible = false;

			double totalkwh = 0;
			double totalseconds = 0;
			double totaldollars = 0;


			foreach (Transaction transaction in transactionTable.transactions)
			{
				transactions.Add(transaction);
				totalkwh += transaction.charger.energy; 
				totalseconds += (transaction.charger.chargingStopTime - transaction.charger.chargingStartTime);  
				totaldollars += transaction.charger.transactionAmount;				
			}

			summarykwh.Text = totalkwh.ToString("#.#");
            
			TimeSpan totalseonds = TimeSpan.FromSeconds(totalseconds);
			string timeString = $"{(int)totalseonds.TotalHours:00}h{totalseonds.Minutes:00}m";
			summaryhours.Text = timeString;
            
			string amtString = totaldollars.ToString("C2");
			summaryamount.Text = amtString;

		}

		private void InitializeComponent()
		{
			BackgroundColor = Color.White;
			SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, false);
			Title = "CHARGING HISTORY";

			Resources.Add(StyleSheet.FromString(".container {\n                flex-direction: column;\n                justify-content: start;\n                padding: 0;\n            }"));

			Resources.Add("DetailDot", new Style(typeof(Image))
			{
				Setters =
				{
					new Setter { Property = VisualElement.WidthRequestProperty, Value = 10d },
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 10d },
					new Setter { Property = Image.AspectProperty, Value = Aspect.AspectFit },
					new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start }
				}
			});

			Resources.Add("RecentDetail", new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.FontFamilyProperty, Value = "MontserratBold" },
					new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#343D46") },
					new Setter { Property = Label.FontSizeProperty, Value = 14d }
				}
			});

			Resources.Add("RecentLabel", new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.FontFamilyProperty, Value = "MontserratBold" },
					new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#A3A3A3") },
					new Setter { Property = Label.FontSizeProperty, Value = 12d }
				}
			});

			Resources.Add("GridEntry", new Style(typeof(Grid))
			{
				Setters =
				{
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 80d }
				}
			});

			Resources.Add("GridEntryRows", new RowDefinitionCollection
			{
				new RowDefinition { Height = 79 },
				new RowDefinition { Height = 1 }
			});

			Resources.Add("EntryContent", new Style(typeof(Grid))
			{
				Setters =
				{
					new Setter { Property = VisualElement.WidthRequestProperty, Value = 320d },
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 79d }
				}
			});

			Resources.Add("EntryContentSE", new Style(typeof(Grid))
			{
				Setters =
				{
					new Setter { Property = VisualElement.WidthRequestProperty, Value = 300d },
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 89d }
				}
			});

			Resources.Add("EntryContentColumns", new ColumnDefinitionCollection
			{
				new ColumnDefinition { Width = 45 },
				new ColumnDefinition { Width = 265 }
			});

			Resources.Add("EntryContentColumnsSE", new ColumnDefinitionCollection
			{
				new ColumnDefinition { Width = 40 },
				new ColumnDefinition { Width = 255 }
			});

			Resources.Add("EntryLine", new Style(typeof(BoxView))
			{
				Setters =
				{
					new Setter { Property = View.MarginProperty, Value = new Thickness(13, 0, 0, 0) }
				}
			});

			Resources.Add("EntryCheckMark", new Style(typeof(Image))
			{
				Setters =
				{
					new Setter { Property = VisualElement.WidthRequestProperty, Value = 28d },
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 28d },
					new Setter { Property = View.MarginProperty, Value = new Thickness(0, 18, 0, 0) }
				}
			});

			Resources.Add("EntryCheckMarkSE", new Style(typeof(Image))
			{
				Setters =
				{
					new Setter { Property = VisualElement.WidthRequestProperty, Value = 26d },
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 26d },
					new Setter { Property = View.MarginProperty, Value = new Thickness(0, 14, 0, 0) }
				}
			});

			Resources.Add("EntryDetail", new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.FontFamilyProperty, Value = "MontserratSemibold" },
					new Setter { Property = Label.TextColorProperty, Value = AppResource("SysanixDark") },
					new Setter { Property = Label.FontSizeProperty, Value = 18d }
				}
			});

			Resources.Add("EntryDetailSE", new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.FontFamilyProperty, Value = "MontserratSemibold" },
					new Setter { Property = Label.TextColorProperty, Value = AppResource("SysanixDark") },
					new Setter { Property = Label.FontSizeProperty, Value = 16d }
				}
			});

			// page header with title and summary
			pagetitle = new Label
			{
				Text = "Past 30 Days",
				FontFamily = "RobotoBlack",
				FontSize = 30,
				TextColor = (Color)AppResource("SysanixDark"),
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0, 0, 0, 15)
			};

			summarykwh = new Label();
			summaryhours = new Label();
			summaryamount = new Label();

			summary = new FlexLayout
			{
				WidthRequest = 260,
				HorizontalOptions = LayoutOptions.Center,
				Direction = FlexDirection.Row,
				JustifyContent = FlexJustify.SpaceBetween
			};
			summary.Children.Add(CreateSummaryItem("dotdark.png", summarykwh, "ENERGY"));
			summary.Children.Add(CreateSummaryItem("dotgreen.png", summaryhours, "TIME"));
			summary.Children.Add(CreateSummaryItem("dotblue.png", summaryamount, "COST"));

			pageheader = new StackLayout
			{
				Padding = new Thickness(0, 20, 0, 10)
			};
			pageheader.Children.Add(pagetitle);
			pageheader.Children.Add(summary);

			// transaction list
			ai = new ActivityIndicator
			{
				IsRunning = true,
				IsVisible = true,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(0, 20, 0, 0)
			};
			Grid.SetRow(ai, 0);

			historyerror = new Label
			{
				IsVisible = false,
				Text = "Sorry, transactions not available.",
				FontFamily = "Montserrat",
				FontSize = 16,
				HorizontalTextAlignment = TextAlignment.Center,
				Padding = new Thickness(30, 0),
				Margin = new Thickness(0, 20, 0, 0)
			};

			listfooter = new BoxView
			{
				Style = (Style)AppResource("NavSpacer")
			};

			history = new CollectionView
			{
				Header = new BoxView { HeightRequest = 0 },
				ItemTemplate = new DataTemplate(CreateTransactionTemplate),
				Footer = listfooter
			};
			Grid.SetRow(history, 0);

			var shadow = new Frame
			{
				ControlTemplate = (ControlTemplate)AppResource("InnerShadowTop"),
				Style = (Style)AppResource("InnerShadowBox")
			};
			Grid.SetRow(shadow, 0);

			var listArea = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = (Color)AppResource("SysanixGray"),
				Padding = new Thickness(0),
				Margin = new Thickness(0)
			};
			FlexLayout.SetGrow(listArea, 1);
			listArea.Children.Add(ai);
			listArea.Children.Add(historyerror);
			listArea.Children.Add(history);
			listArea.Children.Add(shadow);

			var body = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White,
				Padding = new Thickness(0)
			};
			FlexLayout.SetShrink(body, 0);
			body.Children.Add(pageheader);
			body.Children.Add(listArea);

			flexcontainer = new FlexLayout
			{
				StyleClass = new List<string> { "container" }
			};
			Grid.SetRow(flexcontainer, 0);
			Grid.SetColumn(flexcontainer, 0);
			flexcontainer.Children.Add(body);

			floatingnav = new FloatingNav
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End,
				Margin = new Thickness(0, 0, 0, 5),
				NavType = "history"
			};
			Grid.SetRow(floatingnav, 0);
			Grid.SetColumn(floatingnav, 0);

			var root = new Grid();
			root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			root.Children.Add(flexcontainer);
			root.Children.Add(floatingnav);

			Content = root;
		}

		private Grid CreateSummaryItem(string dotImage, Label detail, string caption)
		{
			var grid = new Grid();
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 15 });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var dot = new Image
			{
				Source = dotImage,
				Style = (Style)Resources["DetailDot"]
			};
			grid.Children.Add(dot, 0, 0);

			detail.Text = "--";
			detail.Style = (Style)Resources["RecentDetail"];
			grid.Children.Add(detail, 1, 0);

			var label = new Label
			{
				Text = caption,
				Style = (Style)Resources["RecentLabel"]
			};
			grid.Children.Add(label, 1, 1);

			return grid;
		}

		private static object AppResource(string key)
		{
			return Application.Current.Resources[key];
		}



	}

}

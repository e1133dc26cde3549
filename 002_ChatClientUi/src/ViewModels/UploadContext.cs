/*
 * Holds the upload dialog's state for data binding: three fixed categories, and the chosen
 * category, vehicle, customer, file, name, date and visibility switches. Properties with a backing
 * field raise PropertyChanged through Set on every assignment, even when the value is unchanged.
 * The auto-properties raise nothing, so a bound view does not see changes to them after it has
 * read them.
 */
using ChatClient.Ui.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ChatClient.Ui.ViewModels
{
	/// <summary>
	/// A document category of an upload: Name goes into the metadata, DisplayName is shown.
	/// </summary>
	public class DocumentCategory
	{
		public string Name { get; }
		public string DisplayName { get; }

		public DocumentCategory(string name, string displayName)
		{
			Name = name;
			DisplayName = displayName;
		}

		public override string ToString() => DisplayName;
	}

	/// <summary>
	/// What the upload dialog shows and the user enters there.
	/// </summary>
	public class UploadContext : INotifyPropertyChanged
	{
		public List<DocumentCategory> Categories { get; } = new List<DocumentCategory>
		{
			new DocumentCategory("Other", "Sonstiges"),
			new DocumentCategory("Offer", "Angebot"),
			new DocumentCategory("Invoice", "Rechnung")
		};

		public dynamic Handler { get; set; }
		public string CalledFrom { get; set; }
		public string FileType { get; set; }

		DocumentCategory selectedCategory;
		/// <summary>
		/// "Sonstiges" while nothing is chosen.
		/// </summary>
		public DocumentCategory SelectedCategory {
			// While nothing is chosen, or after null is set, this gives Categories[0], the "Other"
			// entry.
			get => selectedCategory ?? Categories[0];
			set => Set(ref selectedCategory, value);
		}

		/// <summary>
		/// Matching is by DisplayName, so only "Sonstiges", "Angebot" and "Rechnung" work. Any
		/// other text, even the Name "Offer", makes First throw InvalidOperationException.
		/// </summary>
		public void SetCategory(string displayName) => SelectedCategory = Categories.First(c => c.DisplayName == displayName);

		/// <summary>
		/// The setter goes through SelectedCategory, so PropertyChanged names "SelectedCategory",
		/// not "SelectedDocType".
		/// </summary>
		public string SelectedDocType {
			get => SelectedCategory.DisplayName;
			set => SetCategory(value);
		}

		/// <summary>
		/// Only the "Invoice" category gives Invoice; "Offer" and "Other" both give Attachment, so
		/// DocumentTypes.Offer never comes from here.
		/// </summary>
		public DocumentTypes DocumentType => SelectedCategory.Name == "Invoice" ? DocumentTypes.Invoice : DocumentTypes.Attachment;

		/// <summary>
		/// Starts true, so the category choice is enabled until something turns it off.
		/// </summary>
		bool docTypesEnabled = true;
		public bool DocTypesEnabled {
			get => docTypesEnabled;
			set => Set(ref docTypesEnabled, value);
		}

		VehicleInfoModel selectedVehicle;
		public VehicleInfoModel SelectedVehicle {
			get => selectedVehicle;
			set => Set(ref selectedVehicle, value);
		}

		List<VehicleInfoModel> vehicles;
		public List<VehicleInfoModel> Vehicles {
			get => vehicles;
			set => Set(ref vehicles, value);
		}

		public CustomerInfoModel SelectedCustomer { get; set; }

		public Visibility HasDocuments { get; set; }
		public Visibility HasOffers { get; set; }
		public Visibility HasInvoices { get; set; }
		public Visibility NewOfferVisible { get; set; }

		/// <summary>
		/// Like the other Visibility properties, this starts as Visible, the enum's default value.
		/// </summary>
		Visibility newInvoiceVisible;
		/// <summary>
		/// Shows the invoice's number and total.
		/// </summary>
		public Visibility NewInvoiceVisible {
			get => newInvoiceVisible;
			set => Set(ref newInvoiceVisible, value);
		}

		DateTime documentDate;
		public DateTime DocumentDate {
			get => documentDate;
			set => Set(ref documentDate, value);
		}

		string documentFile;
		public string DocumentFile {
			get => documentFile;
			set => Set(ref documentFile, value);
		}

		string documentName;
		public string DocumentName {
			get => documentName;
			set => Set(ref documentName, value);
		}

		public int Mileage { get; set; }
		public string OfferId { get; set; }
		public decimal Total { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// There is no equality check, so each set raises PropertyChanged.
		/// </summary>
		void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}

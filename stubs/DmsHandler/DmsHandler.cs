// Stand-in for the dealer-management host program's Handler, which ChatControl calls late-bound.
// The host can't be had here: this keeps its customers and vehicles in memory lists, answers an
// appointment request with its preferred date (a proposal with the next day) and shows a record in
// a message box.
using ChatClient.Api.Models;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ChatControlHost
{
	/// <summary>
	/// The host's answer to an appointment request.
	/// </summary>
	public class AppointmentAnswer
	{
		public DateTime ConfirmedDate { get; set; }
		public DateTime ProposedDate { get; set; }
	}

	public class DmsHandler
	{
		readonly List<ChatCustomerInfo> Customers = new List<ChatCustomerInfo>();
		readonly List<ChatVehicleInfo> Vehicles = new List<ChatVehicleInfo>();

		/// <summary>The customer's number (its place in the list, from 1), found by id or name, or 0.</summary>
		public int FindCustomer(ChatCustomerInfo customer, int searchMode)
		{
			return Customers.FindIndex(c => (!string.IsNullOrWhiteSpace(c.Id) && c.Id == customer.Id)
				|| (c.FirstName == customer.FirstName && c.LastName == customer.LastName)) + 1;
		}

		public int CreateCustomer(ChatCustomerInfo customer)
		{
			Customers.Add(customer);
			return Customers.Count;
		}

		/// <summary>The vehicle's number, found by VIN or licence plate, or 0.</summary>
		public int FindVehicle(ChatVehicleInfo vehicle)
		{
			return Vehicles.FindIndex(v => (!string.IsNullOrWhiteSpace(v.Vin) && v.Vin == vehicle.Vin)
				|| (!string.IsNullOrWhiteSpace(v.PlateId) && v.PlateId == vehicle.PlateId)) + 1;
		}

		public int CreateVehicle(ChatVehicleInfo vehicle)
		{
			Vehicles.Add(vehicle);
			return Vehicles.Count;
		}

		public object AcceptAppointment(AppMetaDataAppointment appointment)
		{
			return new AppointmentAnswer { ConfirmedDate = appointment.PreferredDate };
		}

		public object SuggestDate(AppMetaDataAppointment appointment)
		{
			return new AppointmentAnswer { ProposedDate = appointment.PreferredDate.AddDays(1) };
		}

		public void ShowCustomer(int number)
		{
			var customer = Customers[number - 1];
			MessageBox.Show($"Kunde {number}: {customer.FirstName} {customer.LastName}, {customer.EmailAddress}");
		}

		public void ShowVehicle(int number)
		{
			var vehicle = Vehicles[number - 1];
			MessageBox.Show($"Fahrzeug {number}: {vehicle.DisplayName}, {vehicle.PlateId}, {vehicle.Vin}");
		}
	}
}

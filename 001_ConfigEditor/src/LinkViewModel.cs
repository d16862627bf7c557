/*
 * Diagram connector for one link. Its target port id is the link's Command, and its source port
 * follows the link's Target, looked up in the shared block port map whenever Target changes. Links
 * start hidden, non-interactive and drawn as one quadratic curve.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Syncfusion.UI.Xaml.Diagram;

namespace ConfigEditor
{
	public class LinkViewModel : ConnectorViewModel
	{
		private Dictionary<string, IPort> blockPorts;

		public LinkDataModel DataModel { get; private set; }

		public LinkViewModel(LinkDataModel dataModel, Dictionary<string, IPort> blockPorts)
		{
			this.blockPorts = blockPorts;
			DataModel = dataModel;
			this.TargetPortID = DataModel.Command;

			dataModel.PropertyChanged += DataModel_PropertyChanged;
			Constraints = ConnectorConstraints.None;
			IsVisible = false;
			this.TargetDecorator = new SegmentDecorator() {  };
			Segments = new ObservableCollection<IConnectorSegment>() { new QuadraticCurveSegment()};
			HitPadding = 0d;
		}

		private void DataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName == "Target")
			{
				// A null Target, or one with no port in the map, detaches the source.
				if(DataModel.Target == null || !blockPorts.ContainsKey(DataModel.Target))
				{
					SourcePort = null;
					return;
				}

				SourcePort = blockPorts[DataModel.Target];
				return;
			}
		}

		private bool isVisible;

		public bool IsVisible
		{
			get
			{
				return isVisible;
			}
			set
			{
				// Notifies only on a real change.
				if(isVisible != value)
				{
					isVisible = value;
					OnPropertyChanged("IsVisible");
				}
			}
		}
	}
}

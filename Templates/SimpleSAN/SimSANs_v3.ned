        //DO NOT DELETE THIS LINE: Matrix Connectivity Start
        hostFarm.to_fabric[0] --> fabricFarm.from_fabric[1];
        //DO NOT DELETE THIS LINE: Matrix Connectivity End

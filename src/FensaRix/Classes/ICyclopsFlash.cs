namespace FensaRix.Classes
{
    /// <summary>
    /// The module's calibration and configuration calls, as ucCalibration and IP_Monitor reach
    /// them.
    /// </summary>
    public interface ICyclopsFlash
    {
        int GetConfigParameter(string parameter);
        void SetConfigParameter(string parameter, string newValue);
        string GetCalibDotBin();
        void SetCalibDotBin(string file);
        string SetCalNudge(CalNudge cn);
        void SaveCurrentFourToFile(string outFile);
        void SaveCurrentFourToSafeTrak(string InFile);
        void SaveCurrentThreeToFile(string outfile);
        void SaveCurrentThreeToSafeTrak(string InFile);
    }
}

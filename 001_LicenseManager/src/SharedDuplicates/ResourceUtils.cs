using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace LicenseManager.SharedDuplicates
{
    /// <summary>
    /// Utilities for resources.
    /// </summary>
    public static class ResourceUtils
    {
        /// <summary>
        /// Finds all available image in the given class. If the property indicates an image sequence, multiple images are returned in ascending order
        /// whereby the first provided property onwards are enumerated as numbers are detected.
        /// </summary>
        /// <typeparam name="T">The class enclosing the wanted property.</typeparam>
        /// <param name="firstImagePropName">The property to find the image for.</param>
        /// <returns>A list of images ordered by sequence number or the single <see cref="Image"/> if not available.</returns>
        public static List<Image> FindImages<T>(string firstImagePropName)
        {
            Type resType = typeof(T);
            // A name ending in _ plus digits marks a sequence; group 1 is the shared prefix.
            Regex regex = new Regex(@"(.*)_[0-9]+$");
            Match match = regex.Match(firstImagePropName);
            List<Image> images = new List<Image> { };
            if (match.Success)
            {
                string imagePropPrefix = match.Groups[1].Value;
                Regex regexImage = new Regex(@"^" + Regex.Escape(imagePropPrefix) + "_[0-9]+$");
                PropertyInfo[] resProps = resType.GetProperties();
                // GetProperties guarantees no order, so the sequence is sorted by its number.
                foreach (PropertyInfo prop in resProps.Where(p => regexImage.IsMatch(p.Name)).OrderBy(p => int.Parse(p.Name.Substring(imagePropPrefix.Length + 1))))
                {
                    if (regexImage.IsMatch(prop.Name) && typeof(Image).IsAssignableFrom(prop.PropertyType))
                    {
                        // The Type passed as target is ignored for static resource properties.
                        images.Add((Image)prop.GetValue(resType));
                    }
                }
            }
            else
            {
                // Throws NullReferenceException when no property has that name.
                images.Add((Image)resType.GetProperty(firstImagePropName).GetValue(resType));
            }
            return images;
        }
    }
}
